/*
 * Account summary for a logged-in session. The first load validates the session key, sends expired
 * passwords to Change and failed loads to Login, then fills name, expiry days and recovery address
 * from the helper. The recovery-address button checks the address against a regex, reloads the
 * helper by session key and stores the address. The other buttons navigate to Change or log out.
 */
using System;
using System.Text.RegularExpressions;

using PasswordChanger;

namespace PasswordChangerWEB
{
    public partial class Overview : System.Web.UI.Page
    {
        #region PROPERTIES
        private SessionData currentSession { get { return new SessionData(Session); } }
        #endregion

        #region GLOBALS
        private string ErrorMessage { get { return Request.QueryString["msg"] != null ? Server.HtmlEncode(Request.QueryString["msg"]) : null; } }
        private string GetGlobalResource(string Key) { return ((GetGlobalResourceObject("GlobalResources", Key) != null) ? GetGlobalResourceObject("GlobalResources", Key).ToString() : String.Format("Add {0} to resx file", Key)); }
        #endregion

        #region EVENTS
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                PasswordHelper helper = new PasswordHelper();
                PasswordHelper.ResultMessage results = helper.LoadWithSessionKey(currentSession.SessionKey);
                if (results == PasswordHelper.ResultMessage.Success)
                {
                    // Passing false lets the rest of Page_Load continue, so the fields below are
                    // still filled before the redirect is sent.
                    if (currentSession.IsPasswordExpired) { Response.Redirect(string.Format("Change.aspx?msg={0}", GetGlobalResource("PasswordIsExpired")), false); }
                }
                else
                {
                    Response.Redirect(String.Format("Login.aspx?msg={0}", GetGlobalResource(Enum.GetName(results.GetType(), results))), false);
                }

                txtRecoveryAddress.Text = helper.GetEmailAdress();
                lblResults.Text = ErrorMessage;

                txtFirstname.Text = helper.Firstname;
                txtLastname.Text = helper.Lastname;
                txtDaysBeforeExpire.Text = helper.PasswordExpiresInDays.ToString();
            }
        }

        protected void btnRecoveryAddress_Click(object sender, EventArgs e)
        {
            string email = txtRecoveryAddress.Text;
            // Same pattern as on the Change page: a local part, "@", a domain and a dot-separated
            // final label.
            string pattern = @"^[A-Za-z0-9\.!#$%&'*+\-/=?^_`{|}~]{1,64}@[A-Za-z0-9\.\-]{1,253}\.[A-Za-z0-9]{1,50}$";
            Match match = Regex.Match(email, pattern);
            if (match.Success)
            {
                PasswordHelper helper = new PasswordHelper();
                // The helper is reloaded on each click because none is kept between requests.
                PasswordHelper.ResultMessage results = helper.LoadWithSessionKey(currentSession.SessionKey);
                if (results == PasswordHelper.ResultMessage.Success)
                {
                    // Because the pattern is anchored at both ends, match.Value is the whole
                    // entered address.
                    PasswordHelper.ResultMessage email_results = helper.SetEmailAddress(match.Value);
                    if (email_results == PasswordHelper.ResultMessage.Success)
                    {
                        lblResults.Text = GetGlobalResource("EmailModified");
                    }
                    else
                    {
                        // Any non-success result reloads Overview, with the message named after
                        // that result's enum value.
                        Response.Redirect(String.Format("Overview.aspx?msg={0}", GetGlobalResource(Enum.GetName(results.GetType(), email_results))), false);
                    }
                }
                else
                {
                    Response.Redirect(String.Format("Login.aspx?msg={0}", GetGlobalResource(Enum.GetName(results.GetType(), results))), false);
                }
            }
            else
            {
                Response.Redirect(String.Format("Overview.aspx?msg={0}", GetGlobalResource("InvalidEmailAddress"), false));
            }
        }

        protected void btnChangePassword_Click(object sender, EventArgs e)
        {
            Response.Redirect("Change.aspx", false);
        }

        protected void btnLogout_Click(object sender, EventArgs e)
        {
            // The session is cleared before the redirect, so Login's Page_Load finds no valid
            // session key.
            currentSession.Logout();
            Response.Redirect("Login.aspx", false);
        }
        #endregion
    }
}
