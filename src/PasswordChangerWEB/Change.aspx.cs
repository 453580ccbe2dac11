/*
 * Lets a user set a new password, either from a logged-in session or from a reset link carrying an
 * "rk" query value. Page_Load and btnChange_Click each build their own PasswordHelper, loading it
 * by reset key when "rk" is present and by session key otherwise; a failed load sends the user
 * away. In session mode the email field is validated and saved before ChangePassword runs. A
 * successful change without a session key logs the user in with the new password and clears the
 * reset key. Non-success results are shown through resource strings looked up by the result's enum
 * name.
 */
using System;
using System.Text.RegularExpressions;

using PasswordChanger;

namespace PasswordChangerWEB
{
    public partial class Change : System.Web.UI.Page
    {
        #region PROPERTIES
        /// <summary>
        /// Each access constructs a new SessionData over the page's Session, so no instance is kept
        /// between reads.
        /// </summary>
        private SessionData currentSession { get { return new SessionData(Session); } }
        #endregion

        #region GLOBALS
        /// <summary>
        /// HTML-encodes "msg" and then restores only the encoded "&lt;br&gt;" tag. For example,
        /// "a&lt;br&gt;b" is shown as a line break, while "&lt;b&gt;" stays as the text
        /// "&amp;lt;b&amp;gt;". The property is null when "msg" is absent.
        /// </summary>
        private string ErrorMessage { get { return Request.QueryString["msg"] != null ? Server.HtmlEncode(Request.QueryString["msg"]).Replace("&lt;br&gt;", "<br>") : null; } }
        /// <summary>
        /// A missing key returns the text "Add {key} to resx file" instead of null, so lookups by
        /// enum name always give something to display.
        /// </summary>
        private string GetGlobalResource(string Key) { return ((GetGlobalResourceObject("GlobalResources", Key) != null) ? GetGlobalResourceObject("GlobalResources", Key).ToString() : String.Format("Add {0} to resx file", Key)); }
        #endregion

        #region EVENTS
        protected void Page_Load(object sender, EventArgs e)
        {
            // Postbacks are handled by the button handlers, which reload the helper themselves.
            if (IsPostBack) { return; }

            string resetToken = Request.QueryString["rk"];
            PasswordHelper helper = new PasswordHelper();
            // A non-empty reset token takes precedence, and the session key is then ignored.
            PasswordHelper.ResultMessage results = string.IsNullOrEmpty(resetToken) ? helper.LoadWithSessionKey(currentSession.SessionKey) : helper.LoadWithResetKey(resetToken);
            if (results == PasswordHelper.ResultMessage.Success)
            {
                if (!String.IsNullOrEmpty(helper.GetEmailAdress()))
                {
                    txtEmail.Text = helper.GetEmailAdress();
                    txtEmail.Visible = false;
                }
                else
                {
                    txtEmail.Text = helper.GetEmailAdress();
                    txtEmail.Visible = true;
                }

                // In reset-token mode the email field stays hidden even when no address is stored.
                if (!String.IsNullOrEmpty(resetToken))
                {
                    txtEmail.Visible = false;
                }
            }
            else
            {
                Response.Redirect("Overview.aspx", false);
            }

            lblResults.Text = ErrorMessage;
        }

        protected void btnChange_Click(object sender, EventArgs e)
        {
            if (txtNewPass1.Text != txtNewPass2.Text)
            {
                lblResults.Text = GetGlobalResource("Change_Error_PasswordnotEqual");
                return;
            }

            string resetToken = Request.QueryString["rk"];
            PasswordHelper helper = new PasswordHelper();
            // The helper from Page_Load is not kept across the postback, so it is loaded again
            // here.
            PasswordHelper.ResultMessage ldapResults = string.IsNullOrEmpty(resetToken) ? helper.LoadWithSessionKey(currentSession.SessionKey) : helper.LoadWithResetKey(resetToken);
            if (ldapResults == PasswordHelper.ResultMessage.Success)
            {
                // Only session mode validates and saves the email; reset mode skips the hidden
                // field.
                if (string.IsNullOrEmpty(resetToken))
                {
                    string email = txtEmail.Text;
                    string pattern = @"^[A-Za-z0-9\.!#$%&'*+\-/=?^_`{|}~]{1,64}@[A-Za-z0-9\.\-]{1,253}\.[A-Za-z0-9]{1,50}$";
                    Match match = Regex.Match(email, pattern);
                    if (!match.Success)
                    {
                        lblResults.Text = GetGlobalResource("Change_Error_EmailInvalid");
                        return;
                    }

                    PasswordHelper.ResultMessage emailResults = helper.SetEmailAddress(txtEmail.Text);

                    // Only DomainNotAccepted stops here; any other result falls through to the
                    // password change.
                    if (emailResults == PasswordHelper.ResultMessage.DomainNotAccepted)
                    {
                        lblResults.Text = GetGlobalResource("DomainNotAccepted");
                        return;
                    }
                }

                PasswordHelper.ResultMessage results = helper.ChangePassword(txtNewPass2.Text, currentSession.UserPassword);
                if (results == PasswordHelper.ResultMessage.Success)
                {
                    // An empty session key covers the reset-token path without a login. In that
                    // case the new password creates the session key, and the reset key is then
                    // cleared.
                    if (string.IsNullOrEmpty(currentSession.SessionKey))
                    {
                        currentSession.SessionKey = helper.ValidateLogin(txtNewPass2.Text);
                        currentSession.UserPassword = txtNewPass2.Text;
                        helper.ClearResetKey();
                    }

                    Response.Redirect(String.Format("Overview.aspx?msg={0}", GetGlobalResource("PasswordChangeSuccess")), false);
                }
                else if (results == PasswordHelper.ResultMessage.PasswordNotAccepted)
                {
                    lblResults.Text = GetGlobalResource("PasswordNotAccepted");
                }
                else if (results == PasswordHelper.ResultMessage.Exception)
                {
                    lblResults.Text = GetGlobalResource("Exception");
                }
                else
                {
                    Response.Redirect(String.Format("Overview.aspx?msg={0}", GetGlobalResource(Enum.GetName(results.GetType(), results))), false);
                }
            }
            else
            {
                // A failed load goes to Login, with the message looked up by the result's enum
                // name.
                Response.Redirect(String.Format("Login.aspx?msg={0}", GetGlobalResource(Enum.GetName(ldapResults.GetType(), ldapResults))), false);
            }
        }

        /// <summary>
        /// Cancel returns to Overview in session mode and to Login in reset-token mode.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            string resetToken = Request.QueryString["rk"];
            if (string.IsNullOrEmpty(resetToken))
            {
                Response.Redirect("Overview.aspx", false);
            }
            else
            {
                Response.Redirect("Login.aspx", false);
            }
        }
        #endregion
    }
}
