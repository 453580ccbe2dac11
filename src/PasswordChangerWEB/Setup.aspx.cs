/*
 * Admin form that shows and edits the values held by Config, including the SQL Server parts of an
 * Entity Framework connection string. Secret fields are shown as the literal "Unchanged", and on
 * submit a field still holding that literal keeps its stored secret. Integer settings are written
 * only when their text parses. Exceptions in either loading or saving are caught and shown in
 * lblResults.
 */
using System;
using PasswordChanger;
using System.Data.SqlClient;
using System.Data.Entity.Core.EntityClient;

namespace PasswordChangerWEB
{
    public partial class Setup : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // The form is filled only on the first load, so a submit postback keeps the admin's
            // edits.
            if (!IsPostBack)
            {
                FillForm();
            }
        }

        private void FillForm()
        {
            try
            {
                // Config.ConnectionString is parsed as an entity connection string. Its
                // ProviderConnectionString is the inner SQL Server string, which supplies catalog,
                // server and user.
                EntityConnectionStringBuilder entityConnectionStringBuilder = new EntityConnectionStringBuilder(Config.ConnectionString);
                SqlConnectionStringBuilder sqlConnectionStringBuilder = new SqlConnectionStringBuilder(entityConnectionStringBuilder.ProviderConnectionString);

                txtDatabaseName.Text = sqlConnectionStringBuilder.InitialCatalog;
                // The stored password is never placed in the page; the literal "Unchanged" is
                // rendered instead, and btnSubmit_Click reads that literal as "keep current".
                txtDatabasePassword.Attributes.Add("value", "Unchanged");
                txtDatabaseServer.Text = sqlConnectionStringBuilder.DataSource;
                txtDatabaseUser.Text = sqlConnectionStringBuilder.UserID;
                
                txtDomain.Text = Config.Domain;
                txtDomainPassword.Attributes.Add("value", "Unchanged");
                txtDomainSearchString.Text = Config.SearchString;
                txtDomainUsername.Text = Config.Username;
                
                txtPasswordExpiresInDays.Text = Config.PasswordExpiresInDays.ToString();

                txtRecoveryMailFromAddress.Text = Config.RecoveryMailFromAddress;

                txtResetKeyTimeout.Text = Config.ResetKeyTimeout.ToString();

                txtSessionTimeout.Text = Config.SessionTimeout.ToString();
                
                txtSmtpHost.Text = Config.SmtpHost;
                txtSmtpPort.Text = Config.SmtpPort.ToString();
                txtSmtpUser.Text = Config.SmtpUser;
                txtSmtpPass.Attributes.Add("value", "Unchanged");

                txtBlacklistedDomains.Text = Config.BlacklistedDomains;

                chbDisplayUserPasswords.Checked = Config.DisplayUserPasswordsInDebugLogging;
                chbForceResetEmail.Checked = Config.ForceEmailAddress;
                chbUseSSL.Checked = Config.UseSSL;
                chbSMTPSSL.Checked = Config.SMTPSSL;
            }
            catch (Exception ex)
            {
                // A failure stops filling at the failing line, so the fields after it stay empty.
                lblResults.Text = String.Format("Load failure: {0}", ex.Message);
            }
        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                // Settings are written one at a time, so an exception partway through keeps the
                // ones already assigned.
                Config.Domain = txtDomain.Text;
                // Entering the exact text "Unchanged" leaves the stored domain password as it is.
                if(txtDomainPassword.Text != "Unchanged")
                {
                    Config.Password = txtDomainPassword.Text;
                }
                Config.SearchString = txtDomainSearchString.Text;
                Config.Username = txtDomainUsername.Text;

                Config.ForceEmailAddress = chbForceResetEmail.Checked;
                Config.UseSSL = chbUseSSL.Checked;
                Config.SMTPSSL = chbSMTPSSL.Checked;
                Config.DisplayUserPasswordsInDebugLogging = chbDisplayUserPasswords.Checked;

                int daysBeforeExpire;
                // Non-numeric input such as "ten" makes TryParse fail, and the old value is kept
                // without any message.
                if (int.TryParse(txtPasswordExpiresInDays.Text, out daysBeforeExpire))
                {
                    Config.PasswordExpiresInDays = daysBeforeExpire;
                }

                Config.RecoveryMailFromAddress = txtRecoveryMailFromAddress.Text;

                int resetKeyTimeout;
                if (int.TryParse(txtResetKeyTimeout.Text, out resetKeyTimeout))
                {
                    Config.ResetKeyTimeout = resetKeyTimeout;
                }

                int sessionTimeout;
                if (int.TryParse(txtSessionTimeout.Text, out sessionTimeout))
                {
                    Config.SessionTimeout = sessionTimeout;
                }
            
                Config.BlacklistedDomains = txtBlacklistedDomains.Text;
                Config.SmtpHost = txtSmtpHost.Text;
                
                int smtpport;
                if (int.TryParse(txtSmtpPort.Text, out smtpport))
                {
                    Config.SmtpPort = smtpport;
                }

                if (txtSmtpPass.Text != "Unchanged")
                {
                    Config.SmtpPass = txtSmtpPass.Text;
                }
                Config.SmtpUser = txtSmtpUser.Text;

                // The current string is parsed again so that only catalog, password, server and
                // user are replaced; other keywords and the entity metadata carry over.
                EntityConnectionStringBuilder entityConnectionStringBuilder = new EntityConnectionStringBuilder(Config.ConnectionString);
                SqlConnectionStringBuilder sqlConnectionStringBuilder = new SqlConnectionStringBuilder(entityConnectionStringBuilder.ProviderConnectionString);
                
                sqlConnectionStringBuilder.InitialCatalog = txtDatabaseName.Text;
                if (txtDatabasePassword.Text != "Unchanged")
                {
                    sqlConnectionStringBuilder.Password = txtDatabasePassword.Text;
                }
                sqlConnectionStringBuilder.DataSource = txtDatabaseServer.Text;
                sqlConnectionStringBuilder.UserID = txtDatabaseUser.Text;
                // The edited SQL string is put back inside the entity builder before saving, so
                // the stored value keeps its Entity Framework form.
                entityConnectionStringBuilder.ProviderConnectionString = sqlConnectionStringBuilder.ConnectionString;
                Config.ConnectionString = entityConnectionStringBuilder.ConnectionString;
                lblResults.Text = "Success, don't forget to secure setup.aspx!";
            }
            catch (Exception ex)
            {
                // Only the exception message is shown. Settings assigned before the failure remain
                // changed.
                lblResults.Text = String.Format("Failure: {0}", ex.Message);
            }
        }
    }
}
