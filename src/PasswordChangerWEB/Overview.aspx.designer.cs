namespace PasswordChangerWEB {
    
    public partial class Overview {
        
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        
        protected global::System.Web.UI.WebControls.Literal Literal1;
        
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        
        protected global::System.Web.UI.WebControls.Label lblHeader;
        
        protected global::System.Web.UI.WebControls.Label lblFirstname;
        
        protected global::System.Web.UI.WebControls.TextBox txtFirstname;
        
        protected global::System.Web.UI.WebControls.Label lblLastname;
        
        protected global::System.Web.UI.WebControls.TextBox txtLastname;
        
        protected global::System.Web.UI.WebControls.Label lblDaysBeforeExpire;
        
        protected global::System.Web.UI.WebControls.TextBox txtDaysBeforeExpire;
        
        protected global::System.Web.UI.WebControls.Label lblRecoveryAddress;
        
        protected global::System.Web.UI.WebControls.TextBox txtRecoveryAddress;
        
        protected global::System.Web.UI.WebControls.Label lblChangePassword;
        
        protected global::System.Web.UI.WebControls.Button btnChangePassword;
        
        protected global::System.Web.UI.WebControls.Label lblResults;
        
        protected global::System.Web.UI.WebControls.Button btnRecoveryAddress;
        
        protected global::System.Web.UI.WebControls.Button btnLogout;
    }
}
