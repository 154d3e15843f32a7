using IniParser;
using System.Globalization;
using System.Text;

namespace WebPortal.Common.Authentication
{
    /// <summary>
    /// The last two-factor validation of a user: [DOMAIN\user] Time (UTC, round-trip format) and
    /// Code in twofactorlogins.ini beside AppControl.ini, written when a code is validated.
    /// </summary>
    public class LoginRequest
    {
        private static string FilePath => Path.Combine(Api.Product.UserDesktopFilesPath, "twofactorlogins.ini");
        private static readonly object fileLock = new object();
        private readonly string domainLogin;

        public LoginRequest(string domainLogin)
        {
            this.domainLogin = domainLogin;
        }

        /// <summary>True when the user validated a code within the last validity seconds.</summary>
        public bool TryGetLoginRequest(out DateTime lastValidationTime, out string authCode, int validityBeforeFirstSession)
        {
            lastValidationTime = DateTime.MinValue;
            authCode = null;
            lock (fileLock)
            {
                if (!File.Exists(FilePath))
                    return false;
                var section = new FileIniDataParser().ReadFile(FilePath, Encoding.UTF8)[domainLogin];
                if (section == null || !DateTime.TryParse(section["Time"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out lastValidationTime))
                    return false;
                authCode = section["Code"];
            }
            return DateTime.UtcNow - lastValidationTime <= TimeSpan.FromSeconds(validityBeforeFirstSession);
        }

        /// <summary>Records that the user has just validated the code.</summary>
        public void Save(string authCode)
        {
            lock (fileLock)
            {
                var parser = new FileIniDataParser();
                var data = File.Exists(FilePath) ? parser.ReadFile(FilePath, Encoding.UTF8) : new IniParser.Model.IniData();
                data[domainLogin]["Time"] = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
                data[domainLogin]["Code"] = authCode;
                parser.WriteFile(FilePath, data, Encoding.UTF8);
            }
        }
    }
}
