namespace PasswordChangerWEB {
    
    public partial class Setup {
        
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        
        protected global::System.Web.UI.WebControls.Label lblDomain;
        
        protected global::System.Web.UI.WebControls.TextBox txtDomain;
        
        protected global::System.Web.UI.WebControls.Label lblDomainSearchString;
        
        protected global::System.Web.UI.WebControls.TextBox txtDomainSearchString;
        
        protected global::System.Web.UI.WebControls.Label lblDomainUsername;
        
        protected global::System.Web.UI.WebControls.TextBox txtDomainUsername;
        
        protected global::System.Web.UI.WebControls.Label lblUseSSL;
        
        protected global::System.Web.UI.WebControls.CheckBox chbUseSSL;
        
        protected global::System.Web.UI.WebControls.Label lblDomainPassword;
        
        protected global::System.Web.UI.WebControls.TextBox txtDomainPassword;
        
        protected global::System.Web.UI.WebControls.Label lblPasswordExpiresInDays;
        
        protected global::System.Web.UI.WebControls.TextBox txtPasswordExpiresInDays;
        
        protected global::System.Web.UI.WebControls.Label lblResetKeyTimeout;
        
        protected global::System.Web.UI.WebControls.TextBox txtResetKeyTimeout;
        
        protected global::System.Web.UI.WebControls.Label lblSessionTimeout;
        
        protected global::System.Web.UI.WebControls.TextBox txtSessionTimeout;
        
        protected global::System.Web.UI.WebControls.Label lblForceResetEmail;
        
        protected global::System.Web.UI.WebControls.CheckBox chbForceResetEmail;
        
        protected global::System.Web.UI.WebControls.Label lblDisplayUserPasswords;
        
        protected global::System.Web.UI.WebControls.CheckBox chbDisplayUserPasswords;
        
        protected global::System.Web.UI.WebControls.Label lblSmtpHost;
        
        protected global::System.Web.UI.WebControls.TextBox txtSmtpHost;
        
        protected global::System.Web.UI.WebControls.Label lblSmtpPort;
        
        protected global::System.Web.UI.WebControls.TextBox txtSmtpPort;
        
        protected global::System.Web.UI.WebControls.Label lblSMTPSSL;
        
        protected global::System.Web.UI.WebControls.CheckBox chbSMTPSSL;
        
        protected global::System.Web.UI.WebControls.Label lblSmtpUser;
        
        protected global::System.Web.UI.WebControls.TextBox txtSmtpUser;
        
        protected global::System.Web.UI.WebControls.Label lblSmtpPass;
        
        protected global::System.Web.UI.WebControls.TextBox txtSmtpPass;
        
        protected global::System.Web.UI.WebControls.Label lblRecoveryMailFromAddress;
        
        protected global::System.Web.UI.WebControls.TextBox txtRecoveryMailFromAddress;
        
        protected global::System.Web.UI.WebControls.Label lblBlacklistedDomains;
        
        protected global::System.Web.UI.WebControls.TextBox txtBlacklistedDomains;
        
        protected global::System.Web.UI.WebControls.Label lblDatabaseServer;
        
        protected global::System.Web.UI.WebControls.TextBox txtDatabaseServer;
        
        protected global::System.Web.UI.WebControls.Label lblDatabaseName;
        
        protected global::System.Web.UI.WebControls.TextBox txtDatabaseName;
        
        protected global::System.Web.UI.WebControls.Label lblDatabaseUser;
        
        protected global::System.Web.UI.WebControls.TextBox txtDatabaseUser;
        
        protected global::System.Web.UI.WebControls.Label lblDatabasePassword;
        
        protected global::System.Web.UI.WebControls.TextBox txtDatabasePassword;
        
        protected global::System.Web.UI.WebControls.Label lblResults;
        
        protected global::System.Web.UI.WebControls.Button btnSubmit;
    }
}
