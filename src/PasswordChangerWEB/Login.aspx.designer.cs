namespace PasswordChangerWEB {
    
    public partial class Login {
        
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        
        protected global::System.Web.UI.WebControls.Literal Literal1;
        
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        
        protected global::System.Web.UI.WebControls.Label lblHeader;
        
        protected global::System.Web.UI.WebControls.TextBox txtUser;
        
        protected global::System.Web.UI.WebControls.TextBox txtCurrentPass;
        
        protected global::System.Web.UI.WebControls.Label lblResults;
        
        protected global::System.Web.UI.WebControls.Button btnLogin;
        
        protected global::System.Web.UI.WebControls.Button btnForgot;
    }
}
