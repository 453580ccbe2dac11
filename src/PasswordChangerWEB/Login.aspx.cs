/*
 * Entry page: a visitor whose session key already loads is sent to Overview. Login delegates to
 * SessionData.Login and shows failures by enum-name resource. "Forgot" loads the user by name and
 * sends a reset email only for the SuccessWithoutPassword result.
 */
using System;
using System.Web;

using PasswordChanger;
namespace PasswordChangerWEB
{
    public partial class Login : System.Web.UI.Page
    {
        #region PROPERTIES
        private SessionData currentSession { get { return new SessionData(Session); } }
        #endregion

        #region GLOBALS
        /// <summary>
        /// Unlike the Change page, no "&lt;br&gt;" is restored, so the whole message is shown as
        /// encoded text.
        /// </summary>
        private string ErrorMessage { get { return Request.QueryString["msg"] != null ? Server.HtmlEncode(Request.QueryString["msg"]) : null; } }
        private string GetGlobalResource(string Key) { return ((GetGlobalResourceObject("GlobalResources", Key) != null) ? GetGlobalResourceObject("GlobalResources", Key).ToString() : String.Format("Add {0} to resx file", Key)); }
        #endregion

        #region EVENTS
        protected void Page_Load(object sender, EventArgs e)
        {
            if (IsPostBack) { return; }

            PasswordHelper helper = new PasswordHelper();
            if (helper.LoadWithSessionKey(currentSession.SessionKey) == PasswordHelper.ResultMessage.Success)//this checks sessionid
            {
                Response.Redirect("Overview.aspx");
            }

            if (!IsPostBack) { lblResults.Text = ErrorMessage; }
        }

        protected void btnLogin_Click(object sender, EventArgs e)
        {
            // An empty username is rejected here before SessionData.Login is called.
            if (String.IsNullOrEmpty(txtUser.Text))
            {
                lblResults.Text = GetGlobalResource("ADUserNotFound");
                return;
            }

            PasswordHelper.ResultMessage results = currentSession.Login(txtUser.Text, txtCurrentPass.Text);
            if (results == PasswordHelper.ResultMessage.Success)
            {
                Response.Redirect("Overview.aspx", false);
            }
            else
            {
                // The result's enum name is the resource key, so each ResultMessage value needs a
                // matching resx entry.
                lblResults.Text = GetGlobalResource(Enum.GetName(results.GetType(), results));
            }
        }

        protected void btnForgot_Click(object sender, EventArgs e)
        {
            string username = txtUser.Text;
            if (String.IsNullOrEmpty(username))
            {
                // An empty username gets the same EmailSent text as every other outcome, so the
                // page does not show whether an account exists.
                lblResults.Text = GetGlobalResource("EmailSent");
                return;
            }

            PasswordHelper helper = new PasswordHelper();
            PasswordHelper.ResultMessage results = helper.Load(username);  // This loads the user up and validates if the username is complete in the system.

            string passwordResetLink = $"{Config.SiteURL}/{Request.ApplicationPath}/Change.aspx";
            // The HTML body resource is HTML-decoded so that encoded markup stored in the resx
            // becomes real tags.
            string htmlBody = Server.HtmlDecode(GetGlobalResource("EmailHTMLBody"));
            string txtBody = GetGlobalResource("EmailTXTBody");
            string EmailSubject = GetGlobalResource("EmailSubject");

            // Only SuccessWithoutPassword triggers the email. Any other Load result, including
            // Success, sends nothing but still shows EmailSent.
            if (results == PasswordHelper.ResultMessage.SuccessWithoutPassword)
            {
                helper.ForgotPassword(passwordResetLink, EmailSubject, htmlBody, txtBody);
            }

            lblResults.Text = GetGlobalResource("EmailSent");
        }
        #endregion
    }
}
