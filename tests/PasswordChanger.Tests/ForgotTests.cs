/*
 * Checks the forgotten password flow: a mail with a reset link goes out only to a user that has a
 * recovery address, and the link opens Change.aspx without a login. Using the link sets the new
 * password, clears the lockout and stops the link from working again.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace PasswordChanger.Tests
{
    public class ForgotTests
    {
        [Fact]
        public void Forgot_MailsAResetLinkThatSetsANewPassword()
        {
            string user = Backend.AddUser("Secret#1");
            new Browser().Login(user, "Secret#1").Press("btnRecoveryAddress", "txtRecoveryAddress", user + "@example.org").Press("btnLogout");
            // Field 9 is the lockout time, so the user is locked out before asking for the reset.
            Backend.ChangeUser(user, 9, DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));

            Browser browser = new Browser().Open(Browser.Site.ToString().Replace("127.0.0.1", "localhost") + "Login.aspx").Press("btnForgot", "txtUser", user);
            Assert.Equal("Email Sent", browser.Text("lblResults"));
            // Undoes quoted-printable encoding: soft line breaks, and =3D for an equals sign.
            string mail = Backend.Mails().Last().Replace("=\n", "").Replace("=3D", "=");
            Assert.Contains("To: " + user + "@example.org", mail);
            Assert.Contains("Subject: Reset Password", mail);
            string link = Regex.Match(mail, "http://\\S+/Change\\.aspx\\?rk=[0-9a-f-]{36}").Value;
            Assert.StartsWith(Browser.Site.ToString(), link);

            browser.Open(link);
            Assert.Equal("Change.aspx", browser.Page);
            Assert.Null(browser.Text("txtEmail"));
            browser.Press("btnChange", "txtNewPass1", "Changed#2", "txtNewPass2", "Changed#2");
            Assert.Equal("Overview.aspx", browser.Page);
            Assert.Equal(user, browser.Text("txtLastname"));
            Assert.Equal("Changed#2", Backend.User(user)[6]);
            Assert.Equal("-", Backend.User(user)[9]);
            Assert.Equal("Login.aspx", new Browser().Open(link).Page);
        }

        [Fact]
        public void Forgot_SendsNoMailWithoutAUserThatHasAnAddress()
        {
            string user = Backend.AddUser("Secret#1");
            int mails = Backend.Mails().Length;
            Browser browser = new Browser().Open("Login.aspx");

            // An empty name, an unknown user and a user without an address all get Email Sent,
            // while the mailbox count stays the same.
            foreach (string name in new[] { "", "nobody", user })
                Assert.Equal("Email Sent", browser.Press("btnForgot", "txtUser", name).Text("lblResults"));
            Assert.Equal(mails, Backend.Mails().Length);
        }
    }
}
