/*
 * Drives the password change page end to end through Browser against the running site, and checks
 * results in the directory file through Backend.User, whose field 6 is the password. The cases
 * cover a normal change, refused new passwords, a missing or rejected recovery address, and reset
 * links. Opening Change.aspx needs a session or a current reset key passed as rk, and Cancel leads
 * back to Overview for a session but to Login for a reset link.
 */
using System;
using Xunit;

namespace PasswordChanger.Tests
{
    public class ChangeTests
    {
        /// <summary>
        /// Saves a recovery address right after login so the change page no longer asks for one,
        /// which the txtEmail checks rely on.
        /// </summary>
        private static Browser LoginWithAddress(string user)
        {
            return new Browser().Login(user, "Secret#1").Press("btnRecoveryAddress", "txtRecoveryAddress", user + "@example.org");
        }

        [Fact]
        public void Change_SetsTheNewPasswordInTheDirectory()
        {
            string user = Backend.AddUser("Secret#1");
            Browser browser = LoginWithAddress(user).Press("btnChangePassword");
            Assert.Equal("Change.aspx", browser.Page);
            // Text returns null when the page has no txtEmail input, so no address field is shown
            // once an address is on record.
            Assert.Null(browser.Text("txtEmail"));

            browser.Press("btnChange", "txtNewPass1", "Changed#2", "txtNewPass2", "Changed#2");
            Assert.Equal("Overview.aspx", browser.Page);
            Assert.Equal("Password changed successfully", browser.Text("lblResults"));
            Assert.Equal("Changed#2", Backend.User(user)[6]);

            browser.Press("btnLogout");
            // After logout the old password is refused and the new one logs in, so the change
            // reached the directory.
            Assert.Equal("Invalid Password", browser.Login(user, "Secret#1").Text("lblResults"));
            Assert.Equal("Overview.aspx", browser.Login(user, "Changed#2").Page);
        }

        [Fact]
        public void Change_RefusesMismatchPolicyAndWrongOldPassword()
        {
            string user = Backend.AddUser("Secret#1");
            Browser browser = LoginWithAddress(user).Open("Change.aspx");

            Assert.Equal("The first entry does not match the confirmation field!",
                browser.Press("btnChange", "txtNewPass1", "Changed#2", "txtNewPass2", "Changed#3").Text("lblResults"));
            // Both entries match here and in the next line, so the refusals come from the policy:
            // one password is short, the other is only lowercase letters.
            Assert.Equal("Password Not Accepted", browser.Press("btnChange", "txtNewPass1", "Ch#2", "txtNewPass2", "Ch#2").Text("lblResults"));
            Assert.Equal("Password Not Accepted", browser.Press("btnChange", "txtNewPass1", "changedtwo", "txtNewPass2", "changedtwo").Text("lblResults"));
            // Changing the directory password behind the session makes the password kept at login
            // wrong as the old password, so the change is refused and the directory keeps the
            // value set here.
            Backend.ChangeUser(user, 6, "Other#3");
            Assert.Equal("Password Not Accepted", browser.Press("btnChange", "txtNewPass1", "Changed#2", "txtNewPass2", "Changed#2").Text("lblResults"));
            Assert.Equal("Change.aspx", browser.Page);
            Assert.Equal("Other#3", Backend.User(user)[6]);
        }

        [Fact]
        public void Change_AsksForARecoveryAddressWhenNoneIsOnRecord()
        {
            string user = Backend.AddUser("Secret#1");
            Browser browser = new Browser().Login(user, "Secret#1").Open("Change.aspx");
            // With no address on record, txtEmail is shown empty rather than absent.
            Assert.Equal("", browser.Text("txtEmail"));
            Assert.Contains("Recovery address:", browser.Html);

            Assert.Equal("Please specify an valid email address!",
                browser.Press("btnChange", "txtNewPass1", "Changed#2", "txtNewPass2", "Changed#2", "txtEmail", "no-address").Text("lblResults"));
            Assert.Equal("Domain Not Accepted",
                browser.Press("btnChange", "txtNewPass1", "Changed#2", "txtNewPass2", "Changed#2", "txtEmail", user + "@mailinator.com").Text("lblResults"));
            // The two refused addresses left the directory password unchanged.
            Assert.Equal("Secret#1", Backend.User(user)[6]);

            browser.Press("btnChange", "txtNewPass1", "Changed#2", "txtNewPass2", "Changed#2", "txtEmail", user + "@example.org");
            Assert.Equal("Password changed successfully", browser.Text("lblResults"));
            Assert.Equal(user + "@example.org", browser.Text("txtRecoveryAddress"));
        }

        [Fact]
        public void Change_WithoutSessionOrValidResetKey_GoesToLogin()
        {
            string user = Backend.AddUser("Secret#1");
            LoginWithAddress(user);
            string key = Guid.NewGuid().ToString();
            // Plants a reset key dated 1441 minutes back, which the site must treat as expired;
            // PrincipalName is the user name at corp.example, as Backend.AddUser writes it.
            Backend.Sql("UPDATE PWCUser SET ResetKey = '" + key + "', ResetKeyCreated = NOW() - INTERVAL 1441 MINUTE WHERE PrincipalName = '" + user + "@corp.example'");

            Assert.Equal("Login.aspx", new Browser().Open("Change.aspx").Page);
            Assert.Equal("Login.aspx", new Browser().Open("Change.aspx?rk=" + Guid.NewGuid()).Page);
            // No session, an unknown key and the expired key each end on Login.
            Assert.Equal("Login.aspx", new Browser().Open("Change.aspx?rk=" + key).Page);
        }

        [Fact]
        public void Cancel_ReturnsToOverviewOrFromAResetLinkToLogin()
        {
            string user = Backend.AddUser("Secret#1");
            Assert.Equal("Overview.aspx", LoginWithAddress(user).Open("Change.aspx").Press("btnCancel").Page);

            string key = Guid.NewGuid().ToString();
            // A reset key dated now is accepted, so the page opens without a session.
            Backend.Sql("UPDATE PWCUser SET ResetKey = '" + key + "', ResetKeyCreated = NOW() WHERE PrincipalName = '" + user + "@corp.example'");
            Browser browser = new Browser().Open("Change.aspx?rk=" + key);
            Assert.Equal("Change.aspx", browser.Page);
            Assert.Equal("Login.aspx", browser.Press("btnCancel").Page);
        }
    }
}
