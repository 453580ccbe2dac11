// Stand-in for Active Directory: the members of System.DirectoryServices.AccountManagement that PasswordHelper calls.
// It works on one plain text file of users (see directory.txt beside it), whose path is in the environment
// variable PWC_DIRECTORY, and writes every change back to that file.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;

namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// Imitates the Active Directory account classes over one tab-separated user file named by
    /// PWC_DIRECTORY. Each lookup rereads the file, and each change to a user rewrites that user's
    /// line, found by SID, under a lock. A context checks the domain name and service credentials
    /// against the file's domain and service entries.
    /// </summary>
    public enum ContextType { Domain }

    [Flags]
    public enum ContextOptions { Negotiate = 1, SecureSocketLayer = 2, Signing = 4 }

    public enum IdentityType { Sid }

    public class PasswordException : Exception
    {
        public PasswordException(string message) : base(message) { }
    }

    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType, string name, string container, string userName, string password)
            : this(contextType, name, container, ContextOptions.Negotiate, userName, password) { }

        public PrincipalContext(ContextType contextType, string name, string container, ContextOptions options, string userName, string password)
        {
            if (!string.Equals(name, DirectoryFile.Entry("domain")[1], StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException(String.Format("The server for domain {0} could not be contacted.", name));
            string[] service = DirectoryFile.Entry("service");
            if (userName != service[1] || password != service[2])
                throw new UnauthorizedAccessException("The user name or password is incorrect.");
        }

        public bool ValidateCredentials(string userName, string password)
        {
            UserPrincipal user = UserPrincipal.Find(u => u.Matches(userName));
            return user != null && user.Fields[6] == password && !user.IsAccountLockedOut();
        }

        public bool ValidateCredentials(string userName, string password, ContextOptions options)
        {
            // The options argument is ignored in this stub, whereas the library uses it to choose
            // how it binds to the server.
            return ValidateCredentials(userName, password);
        }

        public void Dispose() { }
    }

    public class UserPrincipal
    {
        // "user", sAMAccountName, user principal name, SID, given name, surname, password, last password set, never expires, lockout time
        internal string[] Fields;

        private UserPrincipal(string[] fields) { Fields = fields; }

        public string UserPrincipalName { get { return Fields[2]; } }
        public SecurityIdentifier Sid { get { return new SecurityIdentifier(Fields[3]); } }
        public string GivenName { get { return Fields[4]; } }
        public string Surname { get { return Fields[5]; } }
        public DateTime? LastPasswordSet { get { return DirectoryFile.ToDate(Fields[7]); } }
        public bool PasswordNeverExpires { get { return bool.Parse(Fields[8]); } }
        public DateTime? AccountLockoutTime { get { return DirectoryFile.ToDate(Fields[9]); } }

        public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            // The context argument is ignored in this stub, which searches its one file, while the
            // library searches the store that the context names.
            return Find(u => u.Matches(identityValue));
        }

        public static UserPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            return Find(u => u.Fields[3] == identityValue);
        }

        internal static UserPrincipal Find(Func<UserPrincipal, bool> match)
        {
            // Several matches give the first one here, whereas the library's FindByIdentity throws
            // MultipleMatchesException.
            return DirectoryFile.Users().Select(f => new UserPrincipal(f)).FirstOrDefault(match);
        }

        internal bool Matches(string identity)
        {
            return string.Equals(Fields[1], identity, StringComparison.OrdinalIgnoreCase)
                || string.Equals(Fields[2], identity, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsAccountLockedOut() { return AccountLockoutTime != null; }

        public void UnlockAccount() { Save(f => f[9] = "-"); }

        public void RefreshExpiredPassword() { Save(f => f[7] = DirectoryFile.Now()); }

        public void ExpirePasswordNow() { Save(f => f[7] = "-"); }

        public void SetPassword(string newPassword)
        {
            CheckPolicy(newPassword);
            Save(f => { f[6] = newPassword; f[7] = DirectoryFile.Now(); });
        }

        public void ChangePassword(string oldPassword, string newPassword)
        {
            Save(f =>
            {
                if (f[6] != oldPassword)
                    throw new PasswordException("The specified network password is not correct.");
                CheckPolicy(newPassword);
                f[6] = newPassword;
                f[7] = DirectoryFile.Now();
            });
        }

        // At least 7 characters, and 3 of: upper case, lower case, digit, other
        private static void CheckPolicy(string password)
        {
            int kinds = new Func<char, bool>[] { char.IsUpper, char.IsLower, char.IsDigit, c => !char.IsLetterOrDigit(c) }
                .Count(kind => password.Any(kind));
            if (password.Length < 7 || kinds < 3)
                throw new PasswordException("The password does not meet the password policy requirements.");
        }

        private void Save(Action<string[]> change)
        {
            Fields = DirectoryFile.Change(Fields[3], change);
        }
    }

    internal static class DirectoryFile
    {
        private static readonly object FileLock = new object();
        private const string DateFormat = "yyyy-MM-ddTHH:mm:ss";

        private static string Path { get { return Environment.GetEnvironmentVariable("PWC_DIRECTORY"); } }

        private static IEnumerable<string[]> Entries()
        {
            lock (FileLock)
            {
                return File.ReadAllLines(Path).Where(l => l.Length > 0 && !l.StartsWith("#")).Select(l => l.Split('\t')).ToList();
            }
        }

        internal static string[] Entry(string kind) { return Entries().First(e => e[0] == kind); }

        internal static IEnumerable<string[]> Users() { return Entries().Where(e => e[0] == "user"); }

        internal static DateTime? ToDate(string value)
        {
            return value == "-" ? (DateTime?)null : DateTime.ParseExact(value, DateFormat, CultureInfo.InvariantCulture);
        }

        internal static string Now() { return DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture); }

        // Applies a change to the user with this SID in the file, and returns the user's fields as written
        internal static string[] Change(string sid, Action<string[]> change)
        {
            lock (FileLock)
            {
                string[] lines = File.ReadAllLines(Path);
                for (int i = 0; i < lines.Length; i++)
                {
                    string[] entry = lines[i].Split('\t');
                    if (entry[0] == "user" && entry.Length > 3 && entry[3] == sid)
                    {
                        change(entry);
                        lines[i] = string.Join("\t", entry);
                        File.WriteAllLines(Path, lines);
                        return entry;
                    }
                }
                throw new InvalidOperationException(String.Format("No such object: {0}", sid));
            }
        }
    }
}
