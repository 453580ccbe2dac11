/*
 * Checks login, the overview page, recovery address editing, logout and session expiry on the
 * running site, with users added to the directory file by Backend.AddUser, whose given name is
 * Given and surname the user name. An expired password sends the login straight to Change.aspx,
 * and each page given a msg query here shows it HTML-encoded in lblResults.
 */
using Xunit;

namespace PasswordChanger.Tests
{
    public class LoginTests
    {
        [Fact]
        public void Login_OpensOverviewWithNameAndDaysToExpiry()
        {
            string user = Backend.AddUser("Secret#1");
            Browser browser = new Browser().Login(user, "Secret#1");

            Assert.Equal("Overview.aspx", browser.Page);
            Assert.Equal("Given", browser.Text("txtFirstname"));
            Assert.Equal(user, browser.Text("txtLastname"));
            // With PasswordExpiresInDays at 90, as SetupTests leaves it, a password set just now
            // has 90 days left.
            Assert.Equal("90", browser.Text("txtDaysBeforeExpire"));
            // An existing session makes Login.aspx go on to the overview.
            Assert.Equal("Overview.aspx", browser.Open("Login.aspx").Page);
        }

        [Fact]
        public void Login_RefusesWrongUserPasswordAndLockedOutAccount()
        {
            string user = Backend.AddUser("Secret#1"), locked = Backend.AddUser("Secret#1", lockedOut: true);
            Browser browser = new Browser();

            // An empty name fails the directory lookup like an unknown one.
            Assert.Equal("AD User Not Found", browser.Login("", "Secret#1").Text("lblResults"));
            Assert.Equal("AD User Not Found", browser.Login("nobody", "Secret#1").Text("lblResults"));
            Assert.Equal("Invalid Password", browser.Login(user, "Secret#2").Text("lblResults"));
            // The right password still gets User Locked Out, because the lockout is checked before
            // the password.
            Assert.Equal("User Locked Out", browser.Login(locked, "Secret#1").Text("lblResults"));
            Assert.Equal("Login.aspx", browser.Page);
        }

        [Fact]
        public void Overview_ExpiredPassword_SendsToChangeWhereItIsChanged()
        {
            // A password never set, shown as -, and one set long ago both count as expired.
            foreach (string lastSet in new[] { "-", "2020-01-01T00:00:00" })
            {
                string user = Backend.AddUser("Secret#1", lastSet);
                Browser browser = new Browser().Login(user, "Secret#1");

                Assert.Equal("Change.aspx", browser.Page);
                Assert.Contains("Your password is expired!<br>Be sure you update it", browser.Html);
                // The msg text arrives encoded, so markup in the query does not render as HTML.
                Assert.Contains("<span id=\"lblResults\">&lt;b&gt;x&lt;/b&gt;</span>", browser.Open("Change.aspx?msg=<b>x</b>").Html);

                browser.Press("btnChange", "txtNewPass1", "Changed#2", "txtNewPass2", "Changed#2", "txtEmail", user + "@example.org");
                Assert.Equal("Overview.aspx", browser.Page);
                Assert.Equal("Password changed successfully", browser.Text("lblResults"));
                // The days count restarts at the full 90 after the change.
                Assert.Equal("90", browser.Text("txtDaysBeforeExpire"));
            }
        }

        [Fact]
        public void RecoveryAddress_IsModifiedAndShownOnTheNextVisit()
        {
            string user = Backend.AddUser("Secret#1");
            Browser browser = new Browser().Login(user, "Secret#1");

            browser.Press("btnRecoveryAddress", "txtRecoveryAddress", user + "@example.org");
            Assert.Equal("Email Modified", browser.Text("lblResults"));
            Assert.Equal(user + "@example.org", browser.Open("Overview.aspx").Text("txtRecoveryAddress"));
            Assert.Contains("<span id=\"lblResults\">&lt;b&gt;x&lt;/b&gt;</span>", browser.Open("Overview.aspx?msg=<b>x</b>").Html);
        }

        [Fact]
        public void RecoveryAddress_RefusesMalformedAndBlacklisted()
        {
            string user = Backend.AddUser("Secret#1");
            Browser browser = new Browser().Login(user, "Secret#1");

            Assert.Equal("Invalid Email Address", browser.Press("btnRecoveryAddress", "txtRecoveryAddress", "no-address").Text("lblResults"));
            Assert.Equal("Domain Not Accepted", browser.Press("btnRecoveryAddress", "txtRecoveryAddress", user + "@mailinator.com").Text("lblResults"));
            // Neither refused address was saved, so the field stays empty.
            Assert.Equal("", browser.Open("Overview.aspx").Text("txtRecoveryAddress"));
        }

        [Fact]
        public void Logout_EndsTheSession()
        {
            string user = Backend.AddUser("Secret#1");
            Browser browser = new Browser().Login(user, "Secret#1");

            Assert.Equal("Login.aspx", browser.Press("btnLogout").Page);
            browser.Open("Overview.aspx");
            Assert.Equal("Login.aspx", browser.Page);
            // After logout the old session key is refused, and the reason is shown on Login.
            Assert.Equal("Invalid session key", browser.Text("lblResults"));
            Assert.Contains("<span id=\"lblResults\">&lt;b&gt;x&lt;/b&gt;</span>", browser.Open("Login.aspx?msg=<b>x</b>").Html);
        }

        [Fact]
        public void Session_OlderThanSessionTimeout_IsRefused()
        {
            string user = Backend.AddUser("Secret#1");
            Browser browser = new Browser().Login(user, "Secret#1");

            // Moves the session key 21 minutes back, one past the 20 that SetupTests shows for
            // SessionTimeout, so the next request must fail.
            Backend.Sql("UPDATE PWCUser SET SessionKeyCreated = NOW() - INTERVAL 21 MINUTE WHERE PrincipalName = '" + user + "@corp.example'");
            browser.Open("Overview.aspx");
            Assert.Equal("Login.aspx", browser.Page);
            Assert.Equal("Invalid session key", browser.Text("lblResults"));
        }
    }
}
