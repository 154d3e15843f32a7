using System.Text;
using System.Text.RegularExpressions;
using OtpNet;
using Xunit;

namespace WebPortal.Tests
{
    /// <summary>SAML sign-in and logout, two-factor sign-in and the lockout, on the second portal.</summary>
    [Collection(nameof(SamlPortal))]
    public class SamlAndTwoFactorTests
    {
        private readonly SamlPortal portal;
        private string Files => Path.Combine(portal.InstallPath, "UserDesktop", "files");

        public SamlAndTwoFactorTests(SamlPortal portal)
        {
            this.portal = portal;
        }

        [Fact]
        public async Task TheLoginLeadsToTheIdentityProviderWhoseSignedAnswerReachesThePortal()
        {
            var browser = new Browser(portal.Port);
            await browser.Get("/Account/Login");
            Assert.Equal("/Saml/Login", browser.Location);
            await browser.Get(browser.Location);
            Assert.StartsWith($"{portal.IdPUrl}/sso?SAMLRequest=", browser.Location);

            var login = await browser.Get(browser.Location);
            Assert.Contains("<p>WebPortal</p>", login);
            var idpForm = System.Net.WebUtility.HtmlDecode(Regex.Match(login, "action=\"([^\"]+)\"").Groups[1].Value);
            var answer = await browser.Post(portal.IdPUrl + idpForm, ("user", "erin@idp.example"));
            Assert.Contains($"action=\"http://127.0.0.1:{portal.Port}/Saml/acs\"", answer);

            // Under Wine 8 the portal cannot check the answer's signature: .NET's RSA public key
            // import asks Wine's bcrypt for a property of the key, which it does not have for RSA
            // keys ("get_key_property unsupported algorithm"). The user is not signed in and the
            // portal shows its SAML error (1408). On Windows the user is signed in and sent to /.
            await browser.SubmitForm(answer);
            Assert.Equal("/Error/1408", browser.Location);
            Assert.Contains("Single sign-on failed.", await browser.Get(browser.Location));
            Assert.False(browser.IsSignedIn);

            // An answer posted to the login page is handed on to the assertion consumer, still posted.
            var samlResponse = System.Net.WebUtility.HtmlDecode(Regex.Match(answer, "name=\"SAMLResponse\" value=\"([^\"]+)\"").Groups[1].Value);
            await browser.PostForm("/Account/FormLogin", "/Account/Login", ("SAMLResponse", samlResponse));
            Assert.Equal(System.Net.HttpStatusCode.TemporaryRedirect, browser.Last.StatusCode);
            Assert.Equal("/Saml/AssertionConsumerService", browser.Location);

            // Single logout started by the identity provider: the portal answers it with a logout
            // response posted back. Under Wine it cannot check the request's signature either, so
            // it answers RequestDenied and the user stays signed in.
            await browser.SignIn("WINEDOM", "erin", "secret");
            await browser.Get($"{portal.IdPUrl}/logout?user=erin@idp.example");
            Assert.StartsWith($"http://127.0.0.1:{portal.Port}/Saml/SingleLogout?SAMLRequest=", browser.Location);
            var logout = await browser.Get(browser.Location);
            Assert.Contains($"action=\"{portal.IdPUrl}/slo\"", logout);
            var logoutResponse = Encoding.UTF8.GetString(Convert.FromBase64String(System.Net.WebUtility.HtmlDecode(Regex.Match(logout, "name=\"SAMLResponse\" value=\"([^\"]+)\"").Groups[1].Value)));
            Assert.Contains("RequestDenied", logoutResponse);
        }

        [Fact]
        public async Task AnEnrolledUserPassesWithTheRightCodeAndOtherServersAreToldSo()
        {
            var secret = Base32Encoding.ToString(KeyGeneration.GenerateRandomKey(20));
            File.WriteAllText(Path.Combine(Files, "twofactorsettings.ini"), "[Global]\nEnabled=yes\n");
            File.WriteAllText(Path.Combine(Files, "twofactorsecrets.ini"), $"[Secrets]\nWINEDOM\\frank={secret}\n");
            try
            {
                var browser = new Browser(portal.Port);
                await browser.SignIn("WINEDOM", "frank", "secret");
                Assert.Equal("/MultiFactorAuth/Validate", browser.Location);
                Assert.False(browser.IsSignedIn);

                var right = new Totp(Base32Encoding.ToBytes(secret)).ComputeTotp();
                var wrong = ((int.Parse(right) + 500000) % 1000000).ToString("D6");
                var page = await browser.PostForm("/MultiFactorAuth/Validate", "/MultiFactorAuth/Validate", ("TwoFaCode", wrong));
                Assert.Contains("The code is not valid.", page);
                Assert.False(browser.IsSignedIn);

                await browser.PostForm("/MultiFactorAuth/Validate", "/MultiFactorAuth/Validate", ("TwoFaCode", right));
                Assert.Equal("/", browser.Location);
                Assert.True(browser.IsSignedIn);

                // Another server asks whether the user passed; the code opens one first session.
                var server = new Browser(portal.Port);
                Assert.Equal("ok", await server.Post("/Account/LoginRequest", ("domain", "WINEDOM"), ("login", "frank")));
                Assert.Equal("ko", await server.Post("/Account/LoginRequest", ("domain", "WINEDOM"), ("login", "frank")));
                Assert.Equal("ko", await server.Post("/Account/LoginRequest", ("domain", "WINEDOM"), ("login", "grace")));
            }
            finally
            {
                File.Delete(Path.Combine(Files, "twofactorsettings.ini"));
                File.Delete(Path.Combine(Files, "twofactorsecrets.ini"));
            }
        }

        [Fact]
        public async Task AUserWithoutASecretEnrolsAnAuthenticatorApp()
        {
            File.WriteAllText(Path.Combine(Files, "twofactorsettings.ini"), "[Global]\nEnabled=yes\n");
            try
            {
                var browser = new Browser(portal.Port);
                await browser.SignIn("WINEDOM", "henry", "secret");
                Assert.Equal("/MultiFactorAuth/Choose", browser.Location);
                await browser.PostForm("/MultiFactorAuth/Choose", "/MultiFactorAuth/Choose", ("SelectedChannel", "app"));
                Assert.Equal("/MultiFactorAuth/Validate", browser.Location);

                var secret = Regex.Match(await browser.Get("/MultiFactorAuth/Validate"), "<code id=\"secret\">([A-Z2-7]+)</code>").Groups[1].Value;
                await browser.PostForm("/MultiFactorAuth/Validate", "/MultiFactorAuth/Validate", ("TwoFaCode", new Totp(Base32Encoding.ToBytes(secret)).ComputeTotp()));
                Assert.Equal("/", browser.Location);
                Assert.Matches($@"WINEDOM\\henry *= *{secret}", File.ReadAllText(Path.Combine(Files, "twofactorsecrets.ini")));
            }
            finally
            {
                File.Delete(Path.Combine(Files, "twofactorsettings.ini"));
                File.Delete(Path.Combine(Files, "twofactorsecrets.ini"));
            }
        }

        [Fact]
        public async Task AfterTheConfiguredFailuresTheAccountIsLocked()
        {
            // Wine's LogonUser accepts any password, so the failures counted here are wrong
            // two-factor codes.
            var secret = Base32Encoding.ToString(KeyGeneration.GenerateRandomKey(20));
            File.WriteAllText(Path.Combine(Files, "twofactorsettings.ini"), "[Global]\nEnabled=yes\n");
            File.WriteAllText(Path.Combine(Files, "twofactorsecrets.ini"), $"[Secrets]\nWINEDOM\\ivan={secret}\n");
            File.WriteAllText(Path.Combine(Files, "lockoutsettings.ini"), "[Lockout]\nmaxfailedattempts=2\n", Encoding.Unicode);
            try
            {
                var browser = new Browser(portal.Port);
                await browser.SignIn("WINEDOM", "ivan", "secret");
                var right = new Totp(Base32Encoding.ToBytes(secret)).ComputeTotp();
                var wrong = ((int.Parse(right) + 500000) % 1000000).ToString("D6");
                Assert.Contains("The code is not valid.", await browser.PostForm("/MultiFactorAuth/Validate", "/MultiFactorAuth/Validate", ("TwoFaCode", wrong)));
                Assert.Contains("Too many failed attempts", await browser.PostForm("/MultiFactorAuth/Validate", "/MultiFactorAuth/Validate", ("TwoFaCode", wrong)));
                Assert.Contains("Too many failed attempts", await browser.PostForm("/MultiFactorAuth/Validate", "/MultiFactorAuth/Validate", ("TwoFaCode", right)));
                Assert.False(browser.IsSignedIn);

                Assert.Contains("Too many failed attempts", await new Browser(portal.Port).SignIn("WINEDOM", "ivan", "secret"));
            }
            finally
            {
                File.Delete(Path.Combine(Files, "twofactorsettings.ini"));
                File.Delete(Path.Combine(Files, "twofactorsecrets.ini"));
                File.Delete(Path.Combine(Files, "lockoutsettings.ini"));
            }
        }
    }
}
