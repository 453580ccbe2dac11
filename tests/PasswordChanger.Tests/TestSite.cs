using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PasswordChanger.Tests
{
    // A browser on the site that test.sh started: keeps the session cookie and posts forms back with their fields
    public class Browser
    {
        public static readonly Uri Site = new Uri("http://127.0.0.1:" + Environment.GetEnvironmentVariable("PWC_PORT") + "/");
        /// <summary>
        /// Each Browser has its own cookie container, so each is a separate session.
        /// </summary>
        private readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });

        public Uri Url { get; private set; }
        public string Html { get; private set; }
        public string Page { get { return Url.AbsolutePath.TrimStart('/'); } }

        public Browser Open(string path) { return Send(new HttpRequestMessage(HttpMethod.Get, new Uri(Site, path))); }

        // Presses a button: sends every field of the form as the page shows it, with the given values over them
        public Browser Press(string button, params string[] nameValues)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            // Hidden fields such as the view state are posted back too, so the page accepts the
            // postback.
            foreach (Match input in Regex.Matches(Html, "<input[^>]*>"))
            {
                string type = Attribute(input.Value, "type"), name = Attribute(input.Value, "name");
                // Browsers send neither buttons that were not pressed nor unchecked checkboxes.
                if (type == "submit" || (type == "checkbox" && !input.Value.Contains("checked")))
                    continue;
                fields[name] = type == "checkbox" ? "on" : Attribute(input.Value, "value") ?? "";
            }
            // nameValues holds name/value pairs, so its length must be even; a null value drops
            // the field.
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                if (nameValues[i + 1] == null) fields.Remove(nameValues[i]); else fields[nameValues[i]] = nameValues[i + 1];
            }
            fields[button] = "x";
            // The action is HTML-encoded in the page and may be relative, so it is decoded and
            // then resolved against the current URL.
            Uri action = new Uri(Url, HttpUtility.HtmlDecode(Attribute(Regex.Match(Html, "<form[^>]*>").Value, "action")));
            return Send(new HttpRequestMessage(HttpMethod.Post, action) { Content = new FormUrlEncodedContent(fields) });
        }

        // The text of a label, or the value of an input; null when the page doesn't show it
        public string Text(string id)
        {
            // Labels render as spans; the lazy match stops at the first closing tag.
            Match span = Regex.Match(Html, "<span id=\"" + id + "\">(.*?)</span>");
            if (span.Success)
                return HttpUtility.HtmlDecode(span.Groups[1].Value);
            Match input = Regex.Match(Html, "<input[^>]*id=\"" + id + "\"[^>]*>");
            // An input with no value attribute gives "", and a missing input gives null.
            return input.Success ? HttpUtility.HtmlDecode(Attribute(input.Value, "value") ?? "") : null;
        }

        public Browser Login(string user, string password)
        {
            return Open("Login.aspx").Press("btnLogin", "txtUser", user, "txtCurrentPass", password);
        }

        private Browser Send(HttpRequestMessage request)
        {
            HttpResponseMessage response = client.SendAsync(request).Result;
            Html = response.Content.ReadAsStringAsync().Result;
            // After redirects this is the last requested URL, so Page names the page that
            // answered.
            Url = response.RequestMessage.RequestUri;
            // Html and Url are set first so a failed status reports the page's content.
            Assert.True(response.IsSuccessStatusCode, Url + ": " + Html);
            return this;
        }

        private static string Attribute(string tag, string name)
        {
            // \b keeps "name" from matching inside "username"; only double-quoted values are
            // found.
            Match m = Regex.Match(tag, "\\b" + name + "=\"([^\"]*)\"");
            return m.Success ? m.Groups[1].Value : null;
        }
    }

    // The Active Directory stand-in's directory file, the database and the mailbox of the started site
    public static class Backend
    {
        private static readonly string DirectoryFile = Environment.GetEnvironmentVariable("PWC_DIRECTORY");
        private static readonly string Maildir = Path.Combine(Environment.GetEnvironmentVariable("PWC_RUN"), "mail", "new");
        /// <summary>
        /// Tests run one at a time, so this counter is never raised concurrently.
        /// </summary>
        private static int count;

        // Adds a user to the directory and returns its user name; the surname is the user name too
        public static string AddUser(string password, string lastPasswordSet = "now", bool lockedOut = false)
        {
            // Ticks keep names apart across runs and count within a run, e.g. "user12345678x3".
            string name = "user" + DateTime.Now.Ticks % 100000000 + "x" + ++count;
            string now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            // The fields are kind, name, mail, SID, given name, surname, password, password set,
            // "false" and lockout time, with "-" meaning not locked.
            File.AppendAllText(DirectoryFile, String.Join("\t", "user", name, name + "@corp.example",
                "S-1-5-21-1-2-" + DateTime.Now.Ticks % 1000000000 + "-" + count, "Given", name, password,
                lastPasswordSet == "now" ? now : lastPasswordSet, "false", lockedOut ? now : "-") + "\n");
            return name;
        }

        // The user's fields in the directory: password at 6, lockout time at 9
        public static string[] User(string name)
        {
            // Single throws when the user is missing or listed twice.
            return File.ReadAllLines(DirectoryFile).Select(l => l.Split('\t')).Single(f => f[0] == "user" && f[1] == name);
        }

        public static void ChangeUser(string name, int field, string value)
        {
            string[] lines = File.ReadAllLines(DirectoryFile);
            for (int i = 0; i < lines.Length; i++)
            {
                string[] f = lines[i].Split('\t');
                if (f[0] == "user" && f[1] == name) { f[field] = value; lines[i] = String.Join("\t", f); }
            }
            File.WriteAllLines(DirectoryFile, lines);
        }

        // Runs SQL on the site's database
        public static void Sql(string sql)
        {
            // PWC_DB supplies the connection arguments, and the SQL is passed inside double
            // quotes.
            using (Process p = Process.Start(new ProcessStartInfo("mariadb", Environment.GetEnvironmentVariable("PWC_DB") + " -e \"" + sql + "\"") { UseShellExecute = false }))
            {
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
        }

        // The mails that the SMTP server received, oldest first
        public static string[] Mails()
        {
            // mail/new is where received mails land; with no folder yet there are no mails.
            return Directory.Exists(Maildir) ? Directory.GetFiles(Maildir).OrderBy(File.GetLastWriteTime).Select(File.ReadAllText).ToArray() : new string[0];
        }
    }
}
