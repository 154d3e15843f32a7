using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace WebPortal.Tests
{
    /// <summary>SAML sign-in and logout on the second portal.</summary>
    [Collection(nameof(SamlPortal))]
    public class SamlTests
    {
        private readonly SamlPortal portal;

        public SamlTests(SamlPortal portal)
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
    }
}
