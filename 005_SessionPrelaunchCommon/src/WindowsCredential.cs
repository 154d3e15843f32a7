/*
 * Wraps the Windows credential store and LogonUser. Add, Delete and Read store, remove and fetch a
 * generic credential under a target name, and ValidateCredentials checks a password by attempting
 * a cleartext network logon. Store failures are logged with the Win32 error text and returned as
 * false.
 */
using log4net;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

namespace SessionPrelaunch.Common
{
    public static class WindowsCredential
    {
        static readonly ILog log = LogManager.GetLogger("WindowsCredential");

        const int LOGON32_PROVIDER_DEFAULT = 0;
        const int LOGON32_LOGON_NETWORK = 3;

        const int LOGON32_LOGON_NETWORK_CLEARTEXT = 8;
        /// <summary>
        /// LogonUser error codes for a correct password whose account needs a change;
        /// ValidateCredentials counts them as valid.
        /// </summary>
        const int ERROR_PASSWORD_MUST_CHANGE = 1907;
        const int ERROR_PASSWORD_EXPIRED = 1330;

        /// <summary>
        /// Writes a generic credential for target, replacing any existing one. The blob is the
        /// password as UTF-16 without a terminator, and its size is the byte count, so "abc" gives
        /// 6 bytes.
        /// </summary>
        public static bool Add(string target, string userName, string password)
        {
            Win32.Credential cred = new Win32.Credential();
            cred.targetName = target;
            cred.type = 1; // CRED_TYPE_GENERIC
            cred.userName = userName;
            cred.attributeCount = 0;
            cred.persist = 3; // CRED_PERSIST_ENTERPRISE
            byte[] bpassword = Encoding.Unicode.GetBytes(password);
            cred.credentialBlobSize = (UInt32)bpassword.Length;
            // The unmanaged copy includes a terminator, but CredWrite stores only
            // credentialBlobSize bytes.
            cred.credentialBlob = Marshal.StringToCoTaskMemUni(password);

            bool retVal = Win32.CredWrite(ref cred, 0);
            // Read straight after the call, before freeing memory, so the error code belongs to
            // CredWrite.
            int lastError = Marshal.GetLastWin32Error();
            // Zeroes the unmanaged password copy before freeing it, on success and on failure.
            Marshal.ZeroFreeCoTaskMemUnicode(cred.credentialBlob);

            if (retVal == false)
            {
                log.Error("An error occurred while adding credential: " + new System.ComponentModel.Win32Exception(lastError).Message);
                return false;
            }
            return true;
        }

        public static bool Delete(string target)
        {
            bool retVal = Win32.CredDelete(target, Win32.CRED_TYPE.CRED_TYPE_GENERIC, 0);

            if (retVal == false)
            {
                log.Error("An error occurred while deleting credential: " + new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()).Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The out values stay empty strings unless the read succeeds. The domain comes from the
        /// target name, not from the stored user name: target "CORP\bob" gives domain "CORP". The
        /// password is decoded as UTF-16, matching Add.
        /// </summary>
        public static bool Read(string target, out string domain, out string username, out string password)
        {
            domain = "";
            username = "";
            password = "";

            Win32.UnMarshalledCredential cred;
            bool retVal = Win32.CredRead(target, Win32.CRED_TYPE.CRED_TYPE_GENERIC, 0, out cred);

            if (retVal == true)
            {
                log.Debug("Successfully read credentials from secure store for " + target);
                domain = Utils.GetDomainName(target);
                username = Utils.GetUserName(cred.UserName);
                password = Encoding.Unicode.GetString(cred.CredentialBlob);
                return true;
            }
            log.Error("An error occurred while reading credentials from secure store: " + new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()).Message);
            return false;
        }

        /// <summary>
        /// Both values are lower-cased first. A name containing @ is passed with a null domain, and
        /// an empty domain becomes "." to select the local account database.
        /// </summary>
        internal static bool ValidateCredentials(string domain, string username, string password)
        {
            string localdomain = domain.ToLowerInvariant();
            string localusername = username.ToLowerInvariant();

            if (localusername.Contains("@"))
            {
                localdomain = null;
            }
            else if (string.IsNullOrEmpty(localdomain))
            {
                localdomain = ".";
            }

            log.Debug("Checking credentials for domain: " + localdomain + "| username: " + localusername);
            IntPtr token = IntPtr.Zero;
            bool returnvalue = Win32.LogonUser(
                        localusername,
                        localdomain,
                        password,
                        LOGON32_LOGON_NETWORK_CLEARTEXT,
                        LOGON32_PROVIDER_DEFAULT,
                        ref token);

            int lastError = Marshal.GetLastWin32Error();
            // Checked whatever returnvalue is, so these two codes turn a failed logon into a valid
            // result.
            if (lastError == ERROR_PASSWORD_MUST_CHANGE || lastError == ERROR_PASSWORD_EXPIRED)
            {
                log.Debug("Logon User Error Code: " + lastError);
                returnvalue = true;
            }

            // Closes the logon token, which is needed only for this check.
            Win32.CloseHandle(token);
            log.Debug("Are Credentials Valid: " + returnvalue);
            return returnvalue;
        }
    }
}
