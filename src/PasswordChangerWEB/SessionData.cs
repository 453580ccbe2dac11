/*
 * Wraps ASP.NET session state to hold a logged-in user's session key and password, and runs login
 * and logout through PasswordHelper. Login stores both values only after the directory lookup
 * succeeds, the account is not locked out and the password validates. The lockout check comes
 * before validation, so a locked account reports UserLockedOut whatever password is given. Logout
 * calls ClearSession on a helper loaded by the current key before wiping both values, and
 * IsPasswordExpired reloads the user by session key on every read.
 */
using System.Web.SessionState;

using PasswordChanger;

namespace PasswordChangerWEB
{
    // The logged-in user's session key and password, kept in the ASP.NET session
    public class SessionData
    {
        private HttpSessionState Session;

        public SessionData(HttpSessionState Session) { this.Session = Session; }

        public string SessionKey { get { return Session["SessionKey"] as string; } set { Session["SessionKey"] = value; } }
        public string UserPassword { get { return Session["UserPassword"] as string; } set { Session["UserPassword"] = value; } }

        public bool IsPasswordExpired
        {
            get
            {
                PasswordHelper helper = new PasswordHelper();
                helper.LoadWithSessionKey(SessionKey);
                return helper.IsPasswordExpired;
            }
        }

        public PasswordHelper.ResultMessage Login(string UserName, string Password)
        {
            PasswordHelper helper = new PasswordHelper();
            PasswordHelper.ResultMessage results = helper.Load(UserName);
            if (results != PasswordHelper.ResultMessage.SuccessWithoutPassword) { return results; }
            if (helper.IsAccountLockedOut) { return PasswordHelper.ResultMessage.UserLockedOut; }

            string key = helper.ValidateLogin(Password);
            if (key == null) { return PasswordHelper.ResultMessage.InvalidPassword; }

            SessionKey = key;
            UserPassword = Password;
            return PasswordHelper.ResultMessage.Success;
        }

        public void Logout()
        {
            PasswordHelper helper = new PasswordHelper();
            helper.LoadWithSessionKey(SessionKey);
            helper.ClearSession();
            SessionKey = null;
            UserPassword = null;
        }
    }
}
