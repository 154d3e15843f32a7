/*
 * Drives the portal's Account and Error pages through Browser, which keeps cookies and exposes the
 * last response, its redirect Location and whether the user is signed in. Some tests turn a
 * feature on by writing an ini file under the installation or a registry value through Wine, check
 * the page that reacts, and undo the change in a finally block. That cleanup leaves the shared
 * Portal collection at its defaults for the other tests.
 */
using System.Net;
using Xunit;

namespace WebPortal.Tests
{
    /// <summary>
    /// Sign-in, sign-out, error and password pages of the portal under Wine. Wine's LogonUser
    /// accepts any password, so a wrong password cannot be shown to be refused here.
    /// </summary>
    [Collection(nameof(Portal))]
    public class SignInTests
    {
        private readonly Portal portal;

        public SignInTests(Portal portal)
        {
            this.portal = portal;
        }

        [Fact]
        public async Task TheLoginPageShowsItsFormOrSendsToTheErrorOfTheTheme()
        {
            var browser = new Browser(portal.Port);
            // An error code in the query string is shown on the login page itself with status 200,
            // not as a redirect.
            var page = await browser.Get("/Account/Login?error=NotConfiguredUsersAreNotAllowed");
            Assert.Equal(HttpStatusCode.OK, browser.Last.StatusCode);
            // Every form field, including the antiforgery token, must be present.
            foreach (var field in new[] { "Login.Domain", "Login.Username", "Login.Password", "Login.RememberMe", "__RequestVerificationToken" })
                Assert.Contains($"name=\"{field}\"", page);
            Assert.Contains("Two-step verification is not set up for your account.", page);

            var settings = Path.Combine(portal.InstallPath, "UserDesktop", "files", "webportalsettings.ini");
            // Selecting the Classic theme makes the login page redirect to error 1410. The file is
            // deleted afterwards so that later tests get the default theme.
            File.WriteAllText(settings, "[WebPortal]\nTheme=Classic\n");
            try
            {
                await browser.Get("/Account/Login");
                Assert.Equal("/Error/1410", browser.Location);
                page = await browser.Get(browser.Location);
                Assert.Contains("The web portal uses another theme", page);
            }
            finally
            {
                File.Delete(settings);
            }
        }

        [Fact]
        public async Task AFormLoginSignsInAndLeadsHome()
        {
            var browser = new Browser(portal.Port);
            // An empty user name is caught by validation: the form comes back with status 200 and
            // no sign-in.
            var page = await browser.SignIn("WINEDOM", "", "secret");
            Assert.Equal(HttpStatusCode.OK, browser.Last.StatusCode);
            Assert.Contains("The Username field is required.", page);
            Assert.False(browser.IsSignedIn);

            await browser.SignIn("WINEDOM", "alice", "secret");
            Assert.Equal("/", browser.Location);
            // Without "remember me" the auth cookie carries no expiry; Cookie.Expires is
            // DateTime.MinValue for such a session cookie.
            Assert.Contains(browser.Cookies.GetAllCookies(), c => c.Name == ".AspNetCore.Cookies" && c.Expires == DateTime.MinValue);
            await browser.Get("/Account/Login");
            // A user who is already signed in and opens the login page is sent straight to /.
            Assert.Equal("/", browser.Location);

            var remembered = new Browser(portal.Port);
            await remembered.SignIn("WINEDOM", "alice", "secret", rememberMe: true);
            Assert.Equal("/", remembered.Location);
            // With rememberMe the cookie is persistent and expires more than an hour ahead.
            Assert.Contains(remembered.Cookies.GetAllCookies(), c => c.Name == ".AspNetCore.Cookies" && c.Expires > DateTime.Now.AddHours(1));
        }

        [Fact]
        public async Task AutoLoginSignsInByGetAndByPost()
        {
            var browser = new Browser(portal.Port);
            // Credentials given in the query string sign in just as the POST form below does.
            await browser.Get("/Account/AutoLogin?user=bob&pwd=secret&domain=WINEDOM");
            Assert.Equal("/", browser.Location);
            Assert.True(browser.IsSignedIn);

            browser = new Browser(portal.Port);
            await browser.Post("/Account/AutoLogin", ("Domain", "WINEDOM"), ("Username", "bob"), ("Password", "secret"));
            Assert.Equal("/", browser.Location);
            Assert.True(browser.IsSignedIn);

            browser = new Browser(portal.Port);
            // An empty user name through AutoLogin also gives the validation page with status 200,
            // not a redirect.
            Assert.Contains("The Username field is required.", await browser.Post("/Account/AutoLogin", ("Domain", "WINEDOM"), ("Username", ""), ("Password", "secret")));
            Assert.Equal(HttpStatusCode.OK, browser.Last.StatusCode);
        }

        [Fact]
        public async Task LogoutAccessDeniedAndTheErrorPageWithItsCode()
        {
            var browser = new Browser(portal.Port);
            // Logging out while not signed in only redirects to /.
            await browser.Get("/Account/Logout");
            Assert.Equal("/", browser.Location);

            await browser.SignIn("WINEDOM", "carol", "secret");
            var page = await browser.Get("/Account/Logout");
            Assert.Contains("You have been signed out.", page);
            Assert.False(browser.IsSignedIn);

            await browser.SignIn("WINEDOM", "carol", "secret");
            // The URL-encoded redirectUrl, once decoded as /Account/Login, is followed after
            // signing out.
            await browser.Get("/Account/Logout?redirectUrl=%2FAccount%2FLogin");
            Assert.Equal("/Account/Login", browser.Location);
            Assert.False(browser.IsSignedIn);

            await browser.SignIn("WINEDOM", "carol", "secret");
            page = await browser.Post("/Account/Logout");
            Assert.Contains("You have been signed out.", page);
            Assert.False(browser.IsSignedIn);

            await browser.SignIn("WINEDOM", "carol", "secret");
            // Opening AccessDenied also signs the user out.
            page = await browser.Get("/Account/AccessDenied");
            Assert.Contains("You do not have access to this page.", page);
            Assert.False(browser.IsSignedIn);

            // Error pages are reached by code, and /Error without a code shows the generic
            // message.
            page = await browser.Get("/Error/1415");
            Assert.Contains("Only external sign-in is allowed on this portal.", page);
            page = await browser.Get("/Error");
            Assert.Contains("An unexpected error occurred.", page);
        }

        [Fact]
        public async Task ThePasswordIsChangedThroughWindowsWhenTheRegistryEnablesIt()
        {
            var browser = new Browser(portal.Port);
            await browser.SignIn("WINEDOM", "dave", "old");
            await browser.Get("/Account/ResetPassword");
            // Without the registry value the reset page redirects to error 1413.
            Assert.Equal("/Error/1413", browser.Location);
            Assert.Contains("Password change is not enabled", await browser.Get(browser.Location));

            await browser.SignIn("WINEDOM", "dave", "old");
            // The /f switch overwrites the value without prompting. Value 1 makes the reset form
            // available, and the finally block deletes the whole WebmasterToolkit key again.
            portal.Run(new[] { "wine", "reg", "add", @"HKLM\Software\RalleTo\JWTS\WebmasterToolkit", "/v", "WebPageWindowsPasswordDisplayResetButton", "/d", "1", "/f" }, portal.WineEnvironment);
            try
            {
                var page = await browser.Get("/Account/ResetPassword");
                // The form comes prefilled with the signed-in user's domain and name.
                Assert.Contains("value=\"WINEDOM\"", page);
                Assert.Contains("value=\"dave\"", page);

                (string, string)[] Fields(string password, string newPassword, string confirmed) =>
                    new[] { ("Domain", "WINEDOM"), ("Username", "dave"), ("Password", password), ("NewPassword", newPassword), ("NewConfirmedPassword", confirmed) };
                // The current password "wrong" differs from "old", which was used to sign in, and
                // the page refuses it.
                page = await browser.PostForm("/Account/ResetPassword", "/Account/ResetPassword", Fields("wrong", "new1", "new1"));
                Assert.Contains("The current password is not valid.", page);
                // A confirmation that differs from the new password is refused before any change
                // is tried.
                page = await browser.PostForm("/Account/ResetPassword", "/Account/ResetPassword", Fields("old", "new1", "new2"));
                Assert.Contains("The new password and its confirmation do not match.", page);

                // Wine's NetUserChangePassword knows only the accounts made in the same process
                // with NetUserAdd: it answers NERR_UserNotFound (2221).
                page = await browser.PostForm("/Account/ResetPassword", "/Account/ResetPassword", Fields("old", "new1", "new1"));
                Assert.Contains("The password of WINEDOM\\dave could not be changed:", page);
                Assert.Contains("The user name could not be found.", page);
            }
            finally
            {
                portal.Run(new[] { "wine", "reg", "delete", @"HKLM\Software\RalleTo\JWTS\WebmasterToolkit", "/f" }, portal.WineEnvironment);
            }
        }

        [Fact]
        public async Task LoginRequestAnswersOkForEveryUserWhileTwoFactorIsNotLicensed()
        {
            var browser = new Browser(portal.Port);
            // Without a login field the answer is "ko"; with one it is "ok", whatever the user.
            Assert.Equal("ko", await browser.Post("/Account/LoginRequest", ("domain", "WINEDOM")));
            Assert.Equal("ok", await browser.Post("/Account/LoginRequest", ("domain", "WINEDOM"), ("login", "erin")));

            // Switched on, two-factor sign-in is still not enforced: the licence stand-in refuses.
            var settings = Path.Combine(portal.InstallPath, "UserDesktop", "files", "twofactorsettings.ini");
            // Two-factor sign-in is enabled in the file, yet LoginRequest still answers ok and the
            // form sign-in still goes to /.
            File.WriteAllText(settings, "[Global]\nEnabled=yes\n");
            try
            {
                Assert.Equal("ok", await browser.Post("/Account/LoginRequest", ("domain", "WINEDOM"), ("login", "erin")));
                await browser.SignIn("WINEDOM", "erin", "secret");
                Assert.Equal("/", browser.Location);
            }
            finally
            {
                File.Delete(settings);
            }
        }

        [Fact]
        public async Task ASignInIsRefusedWhileTheTwoFactorSettingsCannotBeRead()
        {
            // A key given twice: whether the user needs a second factor cannot be told.
            var settings = Path.Combine(portal.InstallPath, "UserDesktop", "files", "twofactorsettings.ini");
            // The sign-in fails with the generic error page instead of passing without a second
            // factor.
            File.WriteAllText(settings, "[Global]\nEnabled=yes\nEnabled=yes\n");
            try
            {
                var browser = new Browser(portal.Port);
                Assert.Contains("An unexpected error occurred.", await browser.SignIn("WINEDOM", "frank", "secret"));
                Assert.False(browser.IsSignedIn);
            }
            finally
            {
                File.Delete(settings);
            }
        }

        [Fact]
        public async Task WindowsSignInIsOfferedToThisMachineButWineCannotCompleteIt()
        {
            // A browser on this machine is offered Windows sign-in (Negotiate). Wine's SSPI has no
            // Kerberos and does NTLM only through Samba's ntlm_auth, which is not installed: the
            // handshake cannot be completed under Wine.
            var browser = new Browser(portal.Port, forwardedFor: null);
            await browser.Get("/Account/ResetPassword");
            // The first request to ResetPassword, before any Authorization header, is answered 401
            // with a single Negotiate challenge.
            Assert.Equal(HttpStatusCode.Unauthorized, browser.Last.StatusCode);
            Assert.Equal("Negotiate", Assert.Single(browser.Last.Headers.WwwAuthenticate).Scheme);

            // The browser's NTLM negotiate message finds no credentials in Wine's SSPI: the
            // unhandled error is shown on the portal's error page.
            browser.Http.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Negotiate", "TlRMTVNTUAABAAAAB4IIogAAAAAAAAAAAAAAAAAAAAAKAGFKAAAADw==");
            var page = await browser.Get("/Account/ResetPassword");
            // Sending the negotiate token makes the request fail with status 500. The portal's own
            // error page is rendered, not a bare server error.
            Assert.Equal(HttpStatusCode.InternalServerError, browser.Last.StatusCode);
            Assert.Contains("<p id=\"error-message\">An unexpected error occurred.</p>", page);
        }
    }
}
