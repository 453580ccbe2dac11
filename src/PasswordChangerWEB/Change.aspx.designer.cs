namespace PasswordChangerWEB {
    
    public partial class Change {
        
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        
        protected global::System.Web.UI.WebControls.Literal Literal1;
        
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        
        protected global::System.Web.UI.WebControls.Label lblHeader;
        
        protected global::System.Web.UI.WebControls.TextBox txtNewPass1;
        
        protected global::System.Web.UI.WebControls.TextBox txtNewPass2;
        
        protected global::System.Web.UI.WebControls.TextBox txtEmail;
        
        protected global::System.Web.UI.WebControls.Label lblResults;
        
        protected global::System.Web.UI.WebControls.Button btnChange;
        
        protected global::System.Web.UI.WebControls.Button btnCancel;
    }
}
