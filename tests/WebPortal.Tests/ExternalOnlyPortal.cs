/*
 * Starts a second, separate portal, with its own temp installation, ports and Wine prefix, that
 * differs only by one extra environment setting. The base Portal constructor reads the overridden
 * Settings property while it starts the process, so the override must not depend on fields of this
 * class. Its own collection gives its tests this fixture instead of the shared Portal.
 */
using Xunit;

namespace WebPortal.Tests
{
    /// <summary>A third portal, set to allow only external (SAML) sign-in.</summary>
    public class ExternalOnlyPortal : Portal
    {
        /// <summary>
        /// In .NET configuration a double underscore in an environment variable name separates
        /// sections, so this sets AllowOnlyExternalAuthentication under CustomSettings.
        /// </summary>
        protected override (string, string)[] Settings => new[] { ("CustomSettings__AllowOnlyExternalAuthentication", "true") };
    }

    [CollectionDefinition(nameof(ExternalOnlyPortal))]
    public class ExternalOnlyPortalCollection : ICollectionFixture<ExternalOnlyPortal> { }

    [Collection(nameof(ExternalOnlyPortal))]
    public class ExternalOnlyTests
    {
        private readonly ExternalOnlyPortal portal;

        public ExternalOnlyTests(ExternalOnlyPortal portal)
        {
            this.portal = portal;
        }

        [Fact]
        public async Task TheLoginPageAndAutoLoginSendToTheErrorOfExternalSignInOnly()
        {
            var browser = new Browser(portal.Port);
            // The form login, the login page and the auto-login with credentials in the query must
            // each redirect to the same error page, and none may sign the browser in.
            foreach (var path in new[] { "/Account/Login", "/Account/FormLogin", "/Account/AutoLogin?user=bob&pwd=secret&domain=WINEDOM" })
            {
                await browser.Get(path);
                // The target is compared exactly, so the portal must answer with this relative
                // path.
                Assert.Equal("/Error/1415", browser.Location);
            }
            Assert.Contains("Only external sign-in is allowed on this portal.", await browser.Get("/Error/1415"));
            // None of the three requests may have left an unexpired authentication cookie.
            Assert.False(browser.IsSignedIn);
        }
    }
}
