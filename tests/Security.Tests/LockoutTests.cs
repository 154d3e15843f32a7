using System.IO;
using System.Text;
using WebPortal.Common.Helpers;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The portal's lockout rule, driven in process as the portal calls it after each sign-in or
    /// two-factor attempt, against [Lockout] maxfailedattempts of lockoutsettings.ini. Under Wine
    /// LogonUser accepts any password, so a refused sign-in cannot feed it over HTTP.
    /// </summary>
    public class LockoutTests
    {
        static readonly ProductInstall install = ProductInstall.Machine;

        [Fact]
        public void AnAccountIsLockedAfterTheConfiguredFailuresInARowAndNeverWithZero()
        {
            var settings = Path.Combine(install.FilesPath, "lockoutsettings.ini");
            try
            {
                File.WriteAllText(settings, "[Lockout]\nmaxfailedattempts=2\n", Encoding.Unicode);
                var ivan = new LockoutController("ivan", @"DOM\ivan");
                Assert.False(ivan.IsAccountLocked(false));
                Assert.True(ivan.IsAccountLocked(false));
                Assert.True(new LockoutController("IVAN", @"dom\IVAN").IsAccountLocked(true));

                // A valid attempt before the limit clears the count.
                var judy = new LockoutController("judy", @"DOM\judy");
                Assert.False(judy.IsAccountLocked(false));
                Assert.False(judy.IsAccountLocked(true));
                Assert.False(judy.IsAccountLocked(false));

                File.WriteAllText(settings, "[Lockout]\nmaxfailedattempts=0\n", Encoding.Unicode);
                var karl = new LockoutController("karl", @"DOM\karl");
                for (int i = 0; i < 5; i++)
                    Assert.False(karl.IsAccountLocked(false));
            }
            finally
            {
                File.Delete(settings);
            }
        }
    }
}
