/*
 * Wraps an Active Directory account for a self-service password flow: one of three Load methods
 * binds a directory context, finds the user and records a result that gates every later call.
 * Loading by user name yields SuccessWithoutPassword, which allows login checks, expiry queries
 * and the forgotten-password mail. Loading through a session or reset key stored on a PWCUser
 * record yields Success, which also allows password changes and e-mail updates. ValidateLogin
 * issues session keys and ForgotPassword issues reset keys through SetKey; the key-based Load
 * methods later accept them only while they are younger than the Config timeouts. Failures are
 * logged and turned into ResultMessage values, null or a silent return rather than thrown.
 */
using System;
using System.Linq;
using System.DirectoryServices.AccountManagement;
using System.Net.Mail;

namespace PasswordChanger
{
    /// <summary>
    /// An instance is stateful: each Load call replaces Context, ADUser and the stored result, and
    /// the other members act on whatever the last Load left behind.
    /// </summary>
    public class PasswordHelper
    {
        // Declare the logger
        static readonly log4net.ILog _log = log4net.LogManager.GetLogger("PasswordHelper");

        /// <summary>
        /// Outcome codes returned by Load and the operations. Success means the user was reached
        /// through a valid session or reset key, while SuccessWithoutPassword means the user was
        /// found by name alone. The literals are plain decimals, so 00 through 09 are 0 through 9,
        /// and NotLoaded is 0, the enum default.
        /// </summary>
        public enum ResultMessage
        {
            NotLoaded = 00,
            InvalidPassword = 01,
            InvalidSessionKey = 02,
            InvalidResetKey = 03,
            ADContextNotLoaded = 04,
            ADUserNotFound = 05,
            UserLockedOut = 06,
            PasswordNotAccepted = 07,
            DomainNotAccepted = 08,
            InvalidEmailAddress = 09,
            Exception = 98,
            Success = 99,
            SuccessWithoutPassword = 100
        }

        /// <summary>
        /// Selects which pair of fields SetKey writes on the PWCUser record: SessionKey with
        /// SessionKeyCreated, or ResetKey with ResetKeyCreated.
        /// </summary>
        public enum KeyType
        {
            Session = 01,
            Reset = 02
        }


        /// <summary>
        /// Directory context and user from the last Load; the guards in IsUserAndContextValid and
        /// on LoadResult depend on these being null when binding or lookup did not succeed.
        /// </summary>
        private PrincipalContext Context;
        private UserPrincipal ADUser;
        /// <summary>
        /// Raw inputs to the Load methods, kept only so error and debug messages can show what the
        /// caller sent.
        /// </summary>
        private string SuppliedUserName, SuppliedResetKey, SuppliedSessionKey;

        // Declare private variables
        private ResultMessage _LoadResult;

        #region "Public accessors"
        public bool IsPasswordExpired
        {
            get
            {
                // True when no last-set time is recorded or the computed expiry lies in the past,
                // unless the account is flagged never to expire. When GetExpiredDate returns null
                // the lifted comparison is false, so in that case only the LastPasswordSet null
                // test can make this true.
                if ((this.ADUser.LastPasswordSet == null || GetExpiredDate() < DateTime.Now) && !this.ADUser.PasswordNeverExpires)
                    return true;
                return false;
            }
        }
        public bool IsAccountLockedOut
        {
            get
            {
                // Reports not locked out, instead of touching a null user, when either the user or
                // the context is missing.
                if (IsUserAndContextValid == PasswordHelper.ResultMessage.ADContextNotLoaded || IsUserAndContextValid == PasswordHelper.ResultMessage.ADUserNotFound)
                    return false;
                return ADUser.IsAccountLockedOut();
            }
        }
        public string Firstname
        {
            get
            {
                // Names are exposed only after a key-based load; a load by user name alone returns
                // empty strings here and in Lastname.
                if (this.LoadResult == PasswordHelper.ResultMessage.Success)
                    return this.ADUser.GivenName;
                return "";
            }
        }
        public string Lastname
        {
            get
            {
                if (this.LoadResult == PasswordHelper.ResultMessage.Success)
                    return this.ADUser.Surname;
                return "";
            }
        }
        public int PasswordExpiresInDays
        {
            get
            {
                // Rounded whole days until expiry. With the password set 10 days ago and
                // Config.PasswordExpiresInDays at 90, the difference is just under 80 days and
                // Convert.ToInt32 rounds it to 80. A password already past expiry gives a negative
                // number; no load or no last-set time gives 0.
                if (this.LoadResult == PasswordHelper.ResultMessage.Success || this.LoadResult == PasswordHelper.ResultMessage.SuccessWithoutPassword)
                {
                    if (this.GetExpiredDate() != null)
                    {
                        return Convert.ToInt32(((DateTime)this.GetExpiredDate() - DateTime.Now).TotalDays);
                    }
                    return 0;
                }
                return 0;
            }
        }
        
        #endregion

        //If Result.NotLoaded then you can't do anything
        private ResultMessage LoadResult
        {
            // Before any Load call the backing field holds the enum default 0, NotLoaded, so every
            // guarded member treats the helper as unusable.
            get { return this._LoadResult; }
        }

        private ResultMessage IsUserAndContextValid
        {
            get
            {
                // ADUser is tested first, so when both are null the answer is ADUserNotFound, not
                // ADContextNotLoaded.
                if (this.ADUser == null)
                    return PasswordHelper.ResultMessage.ADUserNotFound;
                if (this.Context == null)
                    return PasswordHelper.ResultMessage.ADContextNotLoaded;
                return PasswordHelper.ResultMessage.Success;
            }
        }


        #region "Constructors"

        //Locate user by UserName
        public PasswordHelper.ResultMessage Load(string UserName)
        {
            // Each Load builds a fresh context through InitContext. If that fails, Context keeps
            // its previous value, null on a new instance, and the branch below then reports
            // ADContextNotLoaded.
            this.SuppliedUserName = UserName;
            this.InitContext();

            try
            {
                if (Context != null)
                {

                    // FindByIdentity without an IdentityType tries the name against the identity
                    // forms the library supports, such as account name or user principal name.
                    ADUser = UserPrincipal.FindByIdentity(Context, this.SuppliedUserName);

                    if (this.ADUser != null)
                    {
                        // Finding the account by name proves nothing about the caller, so the
                        // weaker result is stored: it permits ValidateLogin and ForgotPassword but
                        // not ChangePassword or SetEmailAddress.
                        _LoadResult = PasswordHelper.ResultMessage.SuccessWithoutPassword;
                        return this.LoadResult;
                    }
                    else
                    {
                        _LoadResult = PasswordHelper.ResultMessage.ADUserNotFound;
                        return this.LoadResult;
                    }
                }
                else
                {
                    _LoadResult = PasswordHelper.ResultMessage.ADContextNotLoaded;
                    return this.LoadResult;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the directory lookup is logged and reported as Exception;
                // ADUser may still hold a value from an earlier load.
                _log.Error(String.Format("On Load(Username) constructor. Username: {0}", this.SuppliedUserName), ex);
                _LoadResult = PasswordHelper.ResultMessage.Exception;
                return LoadResult;
            }
        }


        //Locate user by Reset Key
        public PasswordHelper.ResultMessage LoadWithResetKey(string ResetKey)
        {
            this.SuppliedResetKey = ResetKey;
            this.InitContext();

            try
            {
                // The key must parse as a GUID, match a stored record, carry a creation time and
                // be no older than Config.ResetKeyTimeout minutes before any directory lookup
                // happens.
                if (!IsResetKeyValid(ResetKey))
                {
                    this._LoadResult = PasswordHelper.ResultMessage.InvalidResetKey;
                    return this.LoadResult;
                }

                if (Context != null)
                {

                    // Looks the record up again by the same GUID; the check above has already
                    // shown that Guid.Parse succeeds and that a record existed. The stored SID,
                    // not a name, drives the directory lookup, so an account renamed since the key
                    // was issued is still found.
                    PWCUser user = PWCUser.GetSingle(u => u.ResetKey == Guid.Parse(ResetKey));
                    this.ADUser = UserPrincipal.FindByIdentity(Context, IdentityType.Sid, user.SID);

                    if (this.ADUser != null)
                    {
                        // A valid key counts as proof of identity, so the full Success state is
                        // stored, enabling ChangePassword and SetEmailAddress.
                        _LoadResult = PasswordHelper.ResultMessage.Success;
                        return this.LoadResult;
                    }
                    else
                    {
                        _LoadResult = PasswordHelper.ResultMessage.ADUserNotFound;
                        return this.LoadResult;
                    }
                }
                else
                {
                    _LoadResult = PasswordHelper.ResultMessage.ADContextNotLoaded;
                    return this.LoadResult;
                }
            }
            catch (Exception ex)
            {
                _log.Error(String.Format("On Load(ResetKey). ResetKey: {0}", this.SuppliedResetKey), ex);
                _LoadResult = PasswordHelper.ResultMessage.Exception;
                return LoadResult;
            }
        }

        //Locate user by Session Key
        public PasswordHelper.ResultMessage LoadWithSessionKey(string SessionKey)
        {
            this.SuppliedSessionKey = SessionKey;
            this.InitContext();

            try
            {

                // Same gate as the reset path, with Config.SessionTimeout as the age limit.
                if (!IsSessionValid(SessionKey))
                {
                    _LoadResult = PasswordHelper.ResultMessage.InvalidSessionKey;
                    return LoadResult;
                }

                if (Context != null)
                {

                    PWCUser user = PWCUser.GetSingle(u => u.SessionKey == Guid.Parse(SessionKey));
                    // As with reset keys, the SID saved on the record when the session key was
                    // issued locates the directory account.
                    this.ADUser = UserPrincipal.FindByIdentity(Context, IdentityType.Sid, user.SID);

                    if (this.ADUser != null)
                    {
                        _LoadResult = PasswordHelper.ResultMessage.Success;
                        return this.LoadResult;
                    }
                    else
                    {
                        _LoadResult = PasswordHelper.ResultMessage.ADUserNotFound;
                        return this.LoadResult;
                    }
                }
                else
                {
                    _LoadResult = PasswordHelper.ResultMessage.ADContextNotLoaded;
                    return this.LoadResult;
                }
            }
            catch (Exception ex)
            {
                _log.Error(String.Format("On Load(SessionKey). SessionKey: {0}", this.SuppliedSessionKey), ex);
                _LoadResult = PasswordHelper.ResultMessage.Exception;
                return LoadResult;
            }
        }

        private void InitContext()
        {
            try
            {
                // With SSL the bind asks for Negotiate plus SecureSocketLayer; otherwise the
                // constructor's default options apply. Config.Username and Config.Password are the
                // credentials used for the bind, not the end user's.
                if (Config.UseSSL)
                {
                    Context = new PrincipalContext(ContextType.Domain, Config.Domain, Config.SearchString,
                        ContextOptions.Negotiate | ContextOptions.SecureSocketLayer, Config.Username, Config.Password);
                }
                else
                {
                    Context = new PrincipalContext(ContextType.Domain, Config.Domain, Config.SearchString, Config.Username, Config.Password);
                }
            }
            catch (Exception ex)
            {
                // Failure is only logged; callers find out through Context being null.
                _log.Error("On ADHelper() constructor.", ex);
            }
        }

        //Change AD user password
        public PasswordHelper.ResultMessage ChangePassword(string NewPassword, string OldPassword)
        {
            // Only key-based loads may change a password; any other state, including
            // SuccessWithoutPassword, is handed back unchanged as the result.
            if (this.LoadResult != PasswordHelper.ResultMessage.Success)
            {
                return this.LoadResult;
            }

            try
            {
                PrincipalContext context = null;

                if (Config.UseSSL)
                {
                    // A separate context is opened for the change, with Negotiate in both
                    // branches, and the user is found again by user principal name within it.
                    context = new PrincipalContext(ContextType.Domain, Config.Domain, Config.SearchString,
                        ContextOptions.Negotiate | ContextOptions.SecureSocketLayer, Config.Username, Config.Password);
                }
                else
                {
                    context = new PrincipalContext(ContextType.Domain, Config.Domain, Config.SearchString,
                        ContextOptions.Negotiate, Config.Username, Config.Password);
                }

                UserPrincipal user = UserPrincipal.FindByIdentity(context, ADUser.UserPrincipalName);


                // Unlocking first lets a locked-out account still receive the new password in the
                // same call.
                if ((user.AccountLockoutTime != null))
                {
                    //the account was locked out, so we need to unlock it first
                    user.UnlockAccount();
                }


                // A null OldPassword selects SetPassword, which sets the password without the
                // current one; any other value selects ChangePassword, which requires the current
                // password to be correct. Callers choose the mode by what they pass.
                if (OldPassword == null)
                {
                    try
                    {
                        user.SetPassword(NewPassword);
                    }
                    catch (Exception ex)
                    {
                        _log.Error(String.Format("On ChangePassword using SetPassword for user {0}", ADUser.UserPrincipalName), ex);
                        // Rethrowing after logging hands the error to the outer handlers, which
                        // map it to PasswordNotAccepted or Exception.
                        throw ex;
                    }

                }
                else
                {
                    try
                    {
                        user.ChangePassword(OldPassword, NewPassword);
                    }
                    catch (Exception ex)
                    {
                        _log.Error(String.Format("On ChangePassword using ChangePassword for user {0}", ADUser.UserPrincipalName), ex);
                        throw ex;
                    }

                }

                context.Dispose();

                // The new password appears only as asterisks in the log.
                _log.DebugFormat("User {0} changed password to {1}", ADUser.UserPrincipalName, "********");
                return PasswordHelper.ResultMessage.Success;
            }
            catch (PasswordException ex)
            {
                // A PasswordException from the library means the directory rejected the password
                // change, so callers get PasswordNotAccepted rather than a generic Exception.
                _log.Error(String.Format("PasswordException on ChangePassword for user {0}", ADUser.UserPrincipalName), ex);
                _log.DebugFormat("With new password {0}", "********");
                return PasswordHelper.ResultMessage.PasswordNotAccepted;
            }
            catch (Exception ex)
            {
                _log.Error(String.Format("On ChangePassword for user {0}", ADUser.UserPrincipalName), ex);
                _log.DebugFormat("With new password {0}", "********");

                // Other exceptions whose message carries this HRESULT are also reported as
                // PasswordNotAccepted, as the debug line notes; anything else becomes Exception.
                if (ex.Message.Contains("0x80072035"))
                {
                    _log.Debug("HRESULT: 0x80072035 (Denied by Policy");
                    return PasswordHelper.ResultMessage.PasswordNotAccepted;
                }
                return PasswordHelper.ResultMessage.Exception;
            }
        }

        private DateTime? GetExpiredDate()
        {
            // Null when not loaded or when no last-set time is known. Otherwise the result is
            // LastPasswordSet plus Config.PasswordExpiresInDays days: a password set 5 days ago
            // with a limit of 42 gives a date 37 days ahead.
            if (this.LoadResult != PasswordHelper.ResultMessage.Success && this.LoadResult != PasswordHelper.ResultMessage.SuccessWithoutPassword)
                return null;

            DateTime? date = null;

            if (this.ADUser.LastPasswordSet != null)
                date = ((DateTime)this.ADUser.LastPasswordSet).AddDays(Config.PasswordExpiresInDays);

            return date;
        }

        public String ValidateLogin(String CurrentPassword)
        {
            bool status = false;
            try
            {
                // Returns null when no user is loaded. Null also covers a wrong password, a failed
                // key write and any exception, so callers cannot tell these cases apart.
                if (this.LoadResult != PasswordHelper.ResultMessage.Success && this.LoadResult != PasswordHelper.ResultMessage.SuccessWithoutPassword)
                    return null;

                _log.DebugFormat("ValidateLogin with Username {0} and Password {1}", this.ADUser.UserPrincipalName, "********");


                // For an expired password the account is refreshed just before the credential
                // check and expired again right after, so the must-change state is back in place
                // once validation has run.
                if (IsPasswordExpired)
                {
                    //if the password is expired, validate the old password by "hacking" the whenPasswordLastSet to = -1
                    //and then validating and the setting it back to 0
                    this.ADUser.RefreshExpiredPassword();

                    // With SSL the context's own options are used; without it the call asks for
                    // Negotiate with Signing.
                    if (Config.UseSSL)
                    {
                        status = this.Context.ValidateCredentials(this.ADUser.UserPrincipalName, CurrentPassword);
                    }
                    else
                    {
                        status = this.Context.ValidateCredentials(this.ADUser.UserPrincipalName, CurrentPassword,
                            ContextOptions.Negotiate | ContextOptions.Signing);
                    }

                    this.ADUser.ExpirePasswordNow();
                }
                else
                {
                    if (Config.UseSSL)
                    {
                        status = this.Context.ValidateCredentials(this.ADUser.UserPrincipalName, CurrentPassword);
                    }
                    else
                    {
                        status = this.Context.ValidateCredentials(this.ADUser.UserPrincipalName, CurrentPassword,
                            ContextOptions.Negotiate | ContextOptions.Signing);
                    }
                }

                // A correct password yields a new session key from SetKey, replacing any earlier
                // one for this SID; SetKey itself returns null if storing fails.
                if (status)
                {
                    return SetKey(ADUser, KeyType.Session);
                }
                else
                {
                    _log.InfoFormat("User {0} with SID {1} supplied invalid password", this.ADUser.UserPrincipalName, this.ADUser.Sid);
                    return null;
                }
            }
            catch (Exception ex)
            {
                _log.Error(String.Format("On ValidateLogin for user {0}", this.ADUser.UserPrincipalName), ex);
                return null;
            }
        }

        /// <summary>
        /// Valid only if the string parses as a GUID, some record holds it as SessionKey, that
        /// record has a creation time and its age in minutes does not exceed Config.SessionTimeout.
        /// </summary>
        private bool IsSessionValid(string SessionKey)
        {
            Guid SessionGuid = Guid.Empty;
            if (!Guid.TryParse(SessionKey, out SessionGuid))
            {
                return false;
            }

            PWCUser user = PWCUser.GetSingle(u => u.SessionKey == SessionGuid);

            if (user == null)
            {
                _log.WarnFormat("User not found on IsSessionValid with Sessionkey {0}", SessionKey);
                return false;
            }
            else if (user.SessionKeyCreated == null)
            {
                _log.WarnFormat("No SessionKeyCreated date with SessionKey {0}, this should not be possible! User: {1}", SessionKey, user.PrincipalName);
                return false;
            }


            _log.DebugFormat("Found userSID {0} ({2}) with Sessionkey {1}", user.SID, SessionKey, user.PrincipalName);

            DateTime SessionDate = (DateTime)user.SessionKeyCreated;
            TimeSpan SessionAge = (DateTime.Now - SessionDate);

            // The comparison is strict: with a timeout of 15, a key created exactly 15.0 minutes
            // ago still passes and one created 20 minutes ago does not.
            if (SessionAge.TotalMinutes > Config.SessionTimeout)
            {
                _log.WarnFormat("SessionKey {0} is expired for user {1}!", SessionKey, user.PrincipalName);
                return false;
            }

            _log.DebugFormat("Sessionkey {0} is Valid for user {1}!", SessionKey, user.PrincipalName);
            return true;
        }

        /// <summary>
        /// Mirrors IsSessionValid for reset keys, bounded by Config.ResetKeyTimeout instead.
        /// </summary>
        private bool IsResetKeyValid(string ResetKey)
        {
            Guid resetguid = Guid.Empty;
            if (!Guid.TryParse(ResetKey, out resetguid))
            {
                _log.WarnFormat("Received invalid ResetKey on IsResetKeyValid: {0}", ResetKey);
                return false;
            }

            PWCUser user = PWCUser.GetSingle(u => u.ResetKey == resetguid);


            if (user == null)
            {
                _log.WarnFormat("User not found on IsResetKeyValid with ResetKey {0}", ResetKey);
                return false;
            }
            else if (user.ResetKeyCreated == null)
            {
                _log.WarnFormat("No ResetKeyCreated date with ResetKey {0}, this should not be possible!", ResetKey);
                return false;
            }


            _log.DebugFormat("Found userSID {0} with ResetKey {1}", user.SID, ResetKey);

            DateTime ResetDate = (DateTime)user.ResetKeyCreated;
            TimeSpan ResetAge = (DateTime.Now - ResetDate);

            if (ResetAge.TotalMinutes > Config.ResetKeyTimeout)
            {
                _log.WarnFormat("ResetKey {0} is expired!", ResetKey);
                return false;
            }

            _log.DebugFormat("ResetKey {0} is Valid!", ResetKey);
            return true;
        }

        //Sets a PWC session or reset key in the database
        private String SetKey(UserPrincipal ADUser, PasswordHelper.KeyType type)
        {
            // One new GUID serves as both the stored key and the return value. Format "D" gives 36
            // characters with hyphens, which Guid.TryParse in the validity checks reads back.
            Guid GUID = Guid.NewGuid();
            try
            {
                // Records are matched by SID string: a missing one is created, an existing one
                // updated. Creation times use DateTime.Now, local time, the same clock the
                // validity checks subtract from.
                PWCUser user = PWCUser.GetSingle(u => u.SID == ADUser.Sid.Value);

                if (user == null)
                {
                    _log.InfoFormat("Creating new user: {0}, {1}", ADUser.Sid.Value, ADUser.UserPrincipalName);
                    user = new PWCUser();

                    user.SID = ADUser.Sid.Value;
                    user.PrincipalName = ADUser.UserPrincipalName;
                    if (type == KeyType.Session)
                    {
                        _log.DebugFormat("With sessionkey {0}", GUID.ToString("D"));
                        user.SessionKey = GUID;
                        user.SessionKeyCreated = DateTime.Now;
                    }
                    else if (type == KeyType.Reset)
                    {
                        _log.DebugFormat("With resetkey {0}", GUID.ToString("D"));
                        user.ResetKey = GUID;
                        user.ResetKeyCreated = DateTime.Now;
                    }
                    user.Add();
                }
                else
                {
                    _log.InfoFormat("Updating user: {0}, Old principalname {1} - New principalname {2}",
                        ADUser.Sid.Value,
                        user.PrincipalName, ADUser.UserPrincipalName);
                    if (type == KeyType.Session)
                    {
                        _log.DebugFormat("With a new sessionkey {0}", GUID.ToString("D"));
                        user.SessionKey = GUID;
                        user.SessionKeyCreated = DateTime.Now;
                    }
                    else if (type == KeyType.Reset)
                    {
                        _log.DebugFormat("With a new resetkey {0}", GUID.ToString("D"));
                        user.ResetKey = GUID;
                        user.ResetKeyCreated = DateTime.Now;
                    }
                    // PrincipalName is refreshed on every update so the record follows renames,
                    // while matching always stays on SID.
                    user.PrincipalName = ADUser.UserPrincipalName;
                    user.Update();
                }

                return GUID.ToString("D");
            }
            catch (Exception ex)
            {
                // Any failure while reading or writing the record yields null instead of a key.
                _log.Warn(String.Format("On SetKey ({1}) for SID {0}", ADUser.Sid.Value, type.ToString()), ex);
                return null;
            }
        }

        //Sets and updates the e-mail address associated with this session's user
        public PasswordHelper.ResultMessage SetEmailAddress(String EmailAddress)
        {
            // Changing the stored address needs a key-based load; other states are returned
            // unchanged.
            if (this.LoadResult != PasswordHelper.ResultMessage.Success)
            {
                return this.LoadResult;
            }

            try
            {
                //Split up the blacklisted domains config entry
                string[] blacklisted = Config.BlacklistedDomains.Split(new char[] { ',' });
                //Create a Mailaddress to access the Host
                MailAddress m = new MailAddress(EmailAddress);
                // Reaching this line means MailAddress accepted the address; a malformed one
                // throws FormatException, which the handler below maps to InvalidEmailAddress.
                bool deny = false;

                //check each blacklisted domain to see if any matches
                foreach (string s in blacklisted)
                {
                    if (s.ToUpper() == m.Host.ToUpper())
                    {
                        deny = true;
                    }
                }

                // Validation and storage sit in separate try blocks, so a rejected or malformed
                // address returns before any record is touched.
                if (deny)
                {
                    _log.WarnFormat("User {1} attempted to use blacklisted domain: {0}", m.Host, this.ADUser.UserPrincipalName);
                    return PasswordHelper.ResultMessage.DomainNotAccepted;
                }
            }
            catch (FormatException ex)
            {
                _log.Warn(String.Format("Invalid e-mail address: {0}", EmailAddress), ex);
                return PasswordHelper.ResultMessage.InvalidEmailAddress;
            }
            catch (Exception ex)
            {
                _log.Error(String.Format("With e-mail address: {0}", EmailAddress), ex);
                return PasswordHelper.ResultMessage.Exception;
            }


            try
            {
                //Check if the user already exists

                PWCUser user = PWCUser.GetSingle(u => u.SID == ADUser.Sid.Value);
                // Without a record for this SID a new one is added holding only SID, principal
                // name and address; otherwise the address and principal name are overwritten.
                if (user == null)
                {
                    _log.InfoFormat("Creating new user: {0}, {1}, {2}", ADUser.Sid.Value, ADUser.UserPrincipalName, EmailAddress);
                    user = new PWCUser();
                    user.SID = ADUser.Sid.Value;
                    user.PrincipalName = ADUser.UserPrincipalName;
                    user.AltEmail = EmailAddress;
                    user.Add();
                }
                else
                {
                    _log.InfoFormat("Updating user: {4} Old principal name {0} - New principal name {1}, Old e-mail:{2} - New e-mail {3}",
                        user.PrincipalName, ADUser.UserPrincipalName, user.AltEmail, EmailAddress,
                        ADUser.Sid.Value);
                    user.AltEmail = EmailAddress;
                    user.PrincipalName = ADUser.UserPrincipalName;
                    user.Update();
                }
                return PasswordHelper.ResultMessage.Success;
            }
            catch (Exception ex)
            {
                _log.Error(String.Format("On SetEmailAddress for SessionKey {0} and EmailAddress {1}", this.SuppliedSessionKey, EmailAddress), ex);
                return PasswordHelper.ResultMessage.Exception;
            }
        }


        public String GetEmailAdress()
        {
            // Only key-based loads may read the stored address; null also means no record exists
            // or no address is stored.
            if (this.LoadResult != PasswordHelper.ResultMessage.Success)
            {
                return null;
            }

            try
            {
                PWCUser user = PWCUser.GetSingle(p => p.SID == ADUser.Sid.Value);

                if (user != null)
                {
                    _log.DebugFormat("Found {0} for user {1} with SID {2}",
                        (user.AltEmail == null ? "no e-mail address" : user.AltEmail),
                        user.PrincipalName, user.SID);
                    return user.AltEmail;
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                _log.Error(String.Format("On GetEmailAddress for SessionKey {0}", this.SuppliedSessionKey), ex);
                return null;
            }
        }

        public void ForgotPassword(string BaseURL, string Subject, string BodyHTML, string BodyTXT)
        {
            // Only a load by user name proceeds; key-based loads return at once. Every early exit
            // and every error is invisible to the caller because nothing is returned.
            if (this.LoadResult != PasswordHelper.ResultMessage.SuccessWithoutPassword)
            {
                return;
            }

            try
            {
                //Check if the user already exists
                PWCUser user = PWCUser.GetSingle(u => u.SID == this.ADUser.Sid.Value);
                if (user == null)
                {
                    _log.WarnFormat("User with does not exist. SID: {0} Principalname: {1}", ADUser.Sid, ADUser.UserPrincipalName);
                    return;
                }

                // Without a stored alternate address there is nowhere to send the link, so no
                // reset key is created.
                if (String.IsNullOrEmpty(user.AltEmail))
                {
                    _log.InfoFormat("User does not have email address. SID: {0} Principalname: {1}", user.SID, user.PrincipalName);
                    return;
                }

                String ResetKey = SetKey(ADUser, KeyType.Reset);

                _log.DebugFormat("Resetkey {0} was set for user: {1} with SID: {2}", ResetKey, this.ADUser.UserPrincipalName, this.ADUser.Sid.Value);

                // The key is appended as the rk query parameter, so a BaseURL of /reset with key k
                // gives /reset?rk=k, which fills the {0} slot of both templates. Braces in a
                // template not meant as placeholders must be doubled, or String.Format throws and
                // the error is only logged.
                string URL = String.Format("{0}?rk={1}", BaseURL, ResetKey);
                string mailBodyHTML = String.Format(BodyHTML, URL);
                string mailBodyTXT = String.Format(BodyTXT, URL);

                EmailHelper e = new EmailHelper();
                // The mail goes to the stored alternate address rather than any address held in
                // the directory.
                e.SendRecoveryEmail(user.AltEmail, mailBodyHTML, mailBodyTXT, Subject);
            }
            catch (Exception ex)
            {
                _log.Error("On ForgotPassword ", ex);
            }
        }

        /// <summary>
        /// Clearing both ResetKey and ResetKeyCreated means a used key no longer matches any
        /// record, so IsResetKeyValid rejects it at lookup.
        /// </summary>
        public void ClearResetKey()
        {
            if (this.LoadResult != PasswordHelper.ResultMessage.Success && this.LoadResult != PasswordHelper.ResultMessage.SuccessWithoutPassword)
            {
                return;
            }

            try
            {
                PWCUser user = PWCUser.GetSingle(u => u.SID == this.ADUser.Sid.Value);

                if (user == null)
                    return;

                user.ResetKey = null;
                user.ResetKeyCreated = null;

                user.Update();

                _log.DebugFormat("ResetKey cleared for user: {0} with SID {1}", user.PrincipalName, user.SID);
            }
            catch (Exception ex)
            {
                _log.Error(String.Format("On ClearResetKey with ResetKey {0}", this.SuppliedResetKey), ex);
            }
        }

        /// <summary>
        /// Clearing both SessionKey and SessionKeyCreated ends the session, since IsSessionValid
        /// can no longer find a record holding the old key.
        /// </summary>
        public void ClearSession()
        {
            if (this.LoadResult != PasswordHelper.ResultMessage.Success && this.LoadResult != PasswordHelper.ResultMessage.SuccessWithoutPassword)
            {
                return;
            }

            try
            {
                PWCUser user = PWCUser.GetSingle(u => u.SID == ADUser.Sid.Value);

                if (user == null)
                    return;

                user.SessionKey = null;
                user.SessionKeyCreated = null;

                user.Update();

                _log.DebugFormat("Session cleared for user: {0} with SID {1}", user.PrincipalName, user.SID);
            }
            catch (Exception ex)
            {
                _log.Error(String.Format("On ClearSession with sessionkey {0}", this.SuppliedSessionKey), ex);
            }
        }

        #endregion

    }
}
