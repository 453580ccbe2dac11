/*
 * Reads and writes the site's appSettings and one named connection string in the Web.config at the
 * application root. Every getter and setter reopens the file, so nothing is cached and a value
 * saved through a setter is what the next read returns. Typed properties parse the stored text on
 * each read and write it back with ToString. PWCUser reaches its database through
 * ConnectionString, and EmailHelper takes its sender and SMTP settings from here.
 */
using System;
using System.Configuration;
using System.Web.Configuration;

namespace PasswordChanger
{
    // The site's settings, kept in its Web.config: read anew on each use, so that a saved value counts from the next request
    public static class Config
    {
        public static string Domain { get { return Get("Domain"); } set { Set("Domain", value); } }
        public static string SearchString { get { return Get("SearchString"); } set { Set("SearchString", value); } }
        public static string Username { get { return Get("Username"); } set { Set("Username", value); } }
        public static string Password { get { return Get("Password"); } set { Set("Password", value); } }
        /// <summary>
        /// bool.Parse ignores case, and bool.ToString writes True or False, so a saved flag reads
        /// back unchanged; any other text, such as yes or 1, throws FormatException on read.
        /// </summary>
        public static bool UseSSL { get { return bool.Parse(Get("UseSSL")); } set { Set("UseSSL", value.ToString()); } }
        /// <summary>
        /// int.Parse throws FormatException on empty or non-numeric text and OverflowException
        /// outside the Int32 range, so a malformed entry fails every read of it.
        /// </summary>
        public static int PasswordExpiresInDays { get { return int.Parse(Get("PasswordExpiresInDays")); } set { Set("PasswordExpiresInDays", value.ToString()); } }
        public static int ResetKeyTimeout { get { return int.Parse(Get("ResetKeyTimeout")); } set { Set("ResetKeyTimeout", value.ToString()); } }
        public static int SessionTimeout { get { return int.Parse(Get("SessionTimeout")); } set { Set("SessionTimeout", value.ToString()); } }
        public static bool ForceEmailAddress { get { return bool.Parse(Get("ForceEmailAddress")); } set { Set("ForceEmailAddress", value.ToString()); } }
        public static bool DisplayUserPasswordsInDebugLogging { get { return bool.Parse(Get("DisplayUserPasswordsInDebugLogging")); } set { Set("DisplayUserPasswordsInDebugLogging", value.ToString()); } }
        public static string RecoveryMailFromAddress { get { return Get("RecoveryMailFromAddress"); } set { Set("RecoveryMailFromAddress", value); } }
        public static string SmtpHost { get { return Get("SmtpHost"); } set { Set("SmtpHost", value); } }
        public static int SmtpPort { get { return int.Parse(Get("SmtpPort")); } set { Set("SmtpPort", value.ToString()); } }
        public static string SmtpUser { get { return Get("SmtpUser"); } set { Set("SmtpUser", value); } }
        public static string SmtpPass { get { return Get("SmtpPass"); } set { Set("SmtpPass", value); } }
        public static bool SMTPSSL { get { return bool.Parse(Get("SMTPSSL")); } set { Set("SMTPSSL", value.ToString()); } }
        public static string BlacklistedDomains { get { return Get("BlacklistedDomains"); } set { Set("BlacklistedDomains", value); } }
        /// <summary>
        /// Has no setter, so this class never writes it.
        /// </summary>
        public static string SiteURL { get { return Get("SiteURL"); } }

        public static string ConnectionString
        {
            // Reads the connectionStrings entry named PasswordChangerEntities; PWCUser.Open parses
            // it as an entity connection string, so it must keep that form.
            get { return WebConfigurationManager.OpenWebConfiguration("~").ConnectionStrings.ConnectionStrings["PasswordChangerEntities"].ConnectionString; }
            set
            {
                Configuration config = WebConfigurationManager.OpenWebConfiguration("~");
                config.ConnectionStrings.ConnectionStrings["PasswordChangerEntities"].ConnectionString = value;
                config.Save(ConfigurationSaveMode.Full);
            }
        }

        private static string Get(string key)
        {
            // A key missing from appSettings makes the indexer return null, so Get throws
            // NullReferenceException instead of returning null; Set likewise only updates keys
            // that already exist.
            return WebConfigurationManager.OpenWebConfiguration("~").AppSettings.Settings[key].Value;
        }

        private static void Set(string key, string value)
        {
            Configuration config = WebConfigurationManager.OpenWebConfiguration("~");
            config.AppSettings.Settings[key].Value = value;
            config.Save(ConfigurationSaveMode.Full);
        }
    }
}
