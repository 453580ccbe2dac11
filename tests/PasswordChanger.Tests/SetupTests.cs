/*
 * Drives Setup.aspx, whose settings land in the site's Web.config and take effect on the next
 * request. Each test therefore puts back what it changed for the tests after it, which the
 * assembly attribute runs one at a time.
 */
using System;
using System.IO;
using Xunit;

namespace PasswordChanger.Tests
{
    public class SetupTests
    {
        [Fact]
        public void Setup_SavesTheSettingsThatTheSiteThenUses()
        {
            Browser setup = new Browser().Open("Setup.aspx");
            Assert.Equal("corp.example", setup.Text("txtDomain"));
            // Stored passwords are shown as Unchanged instead of their values.
            Assert.Equal("Unchanged", setup.Text("txtDomainPassword"));
            Assert.Equal("Unchanged", setup.Text("txtDatabasePassword"));
            Assert.Equal("127.0.0.1", setup.Text("txtDatabaseServer"));
            Assert.Equal("passwordchanger_tests", setup.Text("txtDatabaseName"));
            Assert.Equal("pwc", setup.Text("txtDatabaseUser"));

            // The non-numeric session timeout is not saved, and the old 20 stays.
            setup.Press("btnSubmit", "txtPasswordExpiresInDays", "60", "txtSessionTimeout", "soon", "txtBlacklistedDomains", "corp.example,example.net");
            Assert.Equal("Success, don't forget to secure setup.aspx!", setup.Text("lblResults"));
            setup.Open("Setup.aspx");
            Assert.Equal("60", setup.Text("txtPasswordExpiresInDays"));
            Assert.Equal("20", setup.Text("txtSessionTimeout"));
            Assert.Equal("corp.example,example.net", setup.Text("txtBlacklistedDomains"));
            Assert.Contains("<add key=\"PasswordExpiresInDays\" value=\"60\" />",
                File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("PWC_RUN"), "site", "Web.config")));

            string user = Backend.AddUser("Secret#1");
            Browser browser = new Browser().Login(user, "Secret#1");
            Assert.Equal("60", browser.Text("txtDaysBeforeExpire"));
            // The newly blacklisted domain is refused at once.
            Assert.Equal("Domain Not Accepted", browser.Press("btnRecoveryAddress", "txtRecoveryAddress", user + "@example.net").Text("lblResults"));

            // Restores the expiry days and blacklist that the other tests expect.
            setup.Press("btnSubmit", "txtPasswordExpiresInDays", "90", "txtBlacklistedDomains", "corp.example,mailinator.com");
        }

        [Fact]
        public void Login_WithAWrongDomainOrServiceAccount_AnswersADContextNotLoaded()
        {
            string user = Backend.AddUser("Secret#1");
            Browser setup = new Browser().Open("Setup.aspx");
            // Each row names a field, a wrong value and the value to restore.
            string[][] wrongSettings = { new[] { "txtDomain", "other.example", "corp.example" },
                new[] { "txtDomainUsername", "someone", "svc-pwc" }, new[] { "txtDomainPassword", "Wrong#1", "Service#2026" } };

            foreach (string[] setting in wrongSettings)
            {
                setup.Press("btnSubmit", setting[0], setting[1]);
                // Any one wrong domain, account name or account password makes the directory
                // unreachable.
                Assert.Equal("AD Context Not Loaded", new Browser().Login(user, "Secret#1").Text("lblResults"));
                setup.Press("btnSubmit", setting[0], setting[2]);
                Assert.Equal("Overview.aspx", new Browser().Login(user, "Secret#1").Page);
            }
        }
    }
}
