/*
 * Calls the session prelaunch library in this process on the shared ProductInstall.Machine,
 * writing sessionprelaunchsettings.ini in UTF-16 before the calls that read it. xUnit makes a new
 * instance for every test and calls Dispose after it, so the file is deleted each time. A test
 * that writes nothing therefore sees no file, as the first assertion of
 * PrelaunchIsEnabledOnlyByGlobalEnabledYes needs.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using SessionPrelaunch.Common;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// 005's public calls in this process, on the stand-in installation.
    /// </summary>
    public class SessionPrelaunchTests : IDisposable
    {
        static readonly ProductInstall install = ProductInstall.Machine;
        /// <summary>
        /// Lies under the install's FilesPath. The field is static, so every test writes and
        /// deletes the same file.
        /// </summary>
        static readonly string settingsFile = Path.Combine(install.FilesPath, "sessionprelaunchsettings.ini");

        public void Dispose() => File.Delete(settingsFile);

        static void WriteSettings(string text) => File.WriteAllText(settingsFile, text, Encoding.Unicode);

        /// <summary>
        /// With no file the feature is disabled. The check is case-sensitive, so "yes" enables it
        /// and "Yes" does not; spaces around '=' are accepted.
        /// </summary>
        [Fact]
        public void PrelaunchIsEnabledOnlyByGlobalEnabledYes()
        {
            Assert.False(SessionPrelaunchSettings.IsEnabled());
            WriteSettings("[Global]\r\nEnabled = Yes\r\n");
            Assert.False(SessionPrelaunchSettings.IsEnabled());
            WriteSettings("[Global]\r\nEnabled = yes\r\n");
            Assert.True(SessionPrelaunchSettings.IsEnabled());
        }

        /// <summary>
        /// The sections dom\Bob and DOM\Bob collapse into one member named DOM\Bob, and the device
        /// section is left out of every listing.
        /// </summary>
        [Fact]
        public void MembersAreListedByKindAndOnceEach()
        {
            WriteSettings("[Global]\r\nEnabled = yes\r\n" +
                "[dom\\Bob]\r\nType = user\r\nPrelaunchTime = 07:30\r\nAlwaysPrelaunch = yes\r\n" +
                "[DOM\\Bob]\r\nType = user\r\nPrelaunchTime = 08:00\r\n" +
                "[DOM\\Staff]\r\nType = group\r\nPrelaunchTime = 09:00\r\n" +
                "[DOM\\Printer]\r\nType = device\r\nPrelaunchTime = 09:00\r\n");

            Assert.Equal(new[] { "DOM\\Bob", "DOM\\Staff" }, SessionPrelaunchMember.GetAll().Select(m => m.ToString()));
            Assert.Equal(new[] { "DOM\\Bob" }, SessionPrelaunchMember.GetAll(SessionPrelaunchSettings.GetMembersFilter.UserOnly).Select(m => m.DomainName));
            var group = Assert.Single(SessionPrelaunchMember.GetAll(SessionPrelaunchSettings.GetMembersFilter.GroupOnly));
            Assert.True(group.IsGroup);
        }

        [Fact]
        public void MembersAtTheNearestTimeOfDayArePrelaunchedTogetherWhateverTheDayOfTheirTime()
        {
            // Bob has no prelaunch-before time. Ann's is yesterday at 07:30 although her own time
            // is 09:00, yet both are chosen: only the time of day, 07:30, decides.
            var bob = new SessionPrelaunchMember("DOM\\Bob", MemberType.User, "07:30", false);
            var ann = new SessionPrelaunchMember("DOM\\Ann", MemberType.User, "09:00", false);
            ann.SetPrelaunchBefore(DateTime.Today.AddDays(-1).AddHours(7).AddMinutes(30));

            var chosen = Utils.GetNearestPrelaunchBeforeUsers(new[] { bob, ann }.ToList(), out DateTime nearest);

            Assert.Equal(new[] { "DOM\\Bob", "DOM\\Ann" }, chosen.Select(m => m.DomainName));
            Assert.Equal("07:30", nearest.ToString("HH:mm"));
        }

        [Fact]
        public void AccountNamesAreFormattedAsCredentialTargets()
        {
            // The domain is upper-cased and the user name kept. With no domain, or with ".", the
            // machine name is used and the user name is lower-cased. An empty name throws
            // ArgumentException.
            Assert.Equal("DOM\\Bob", SessionPrelaunchMember.GetFormattedDomainName("dom\\Bob"));
            Assert.Equal(Environment.MachineName + "\\bob", SessionPrelaunchMember.GetFormattedDomainName("Bob"));
            Assert.Equal(Environment.MachineName + "\\bob", SessionPrelaunchMember.GetFormattedDomainName(".", "Bob"));
            Assert.Equal("DOM\\Bob", SessionPrelaunchMember.GetFormattedDomainName("dom", "Bob"));
            Assert.Throws<ArgumentException>(() => SessionPrelaunchMember.GetFormattedDomainName(""));
        }

        [Fact]
        public void PipeWordsAreCheckedExactly()
        {
            Assert.True(PipeStatus.IsValidStatus(PipeStatus.CredentialSaved));
            // Matching against the constants is exact: a constant's name, a null or a near
            // spelling is refused.
            Assert.False(PipeStatus.IsValidStatus("CredentialSaved"));
            Assert.False(PipeStatus.IsValidStatus(null));
            Assert.True(PipeCommand.IsValidCommand(PipeCommand.CreateCredential));
            Assert.False(PipeCommand.IsValidCommand("createcredentials"));
        }
    }
}
