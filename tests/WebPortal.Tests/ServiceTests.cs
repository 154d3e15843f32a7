/*
 * Checks the portal's behaviour outside sign-in, over HTTP against the shared Portal fixture: the
 * health check, static web-root folders, legacy load-balancer paths, response headers read from an
 * installation file, ReturnUrl stripping, and the public URL written to the Wine registry. Several
 * tests write files into the fixture's web root and installation folder. Those files persist for
 * every later test in the Portal collection.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace WebPortal.Tests
{
    /// <summary>The portal's service jobs, over HTTP against the portal running under Wine.</summary>
    [Collection(nameof(Portal))]
    public class ServiceTests
    {
        private readonly Portal portal;

        public ServiceTests(Portal portal)
        {
            this.portal = portal;
        }

        [Fact]
        public async Task HealthCheckAnswersHealthy()
        {
            Assert.Equal("Healthy", await portal.Http.GetStringAsync("/healthz"));
        }

        [Fact]
        public async Task TheWebRootsFoldersAreServed()
        {
            // Each file holds its own folder's name, so a response shows which folder served it.
            foreach (var folder in new[] { "software", "ConnectionClient", "download5", "print5", "prints", "RemoteAppClient", "templates" })
                File.WriteAllText(Path.Combine(portal.WebRoot, folder, "file.txt"), folder);

            foreach (var folder in new[] { "software", "ConnectionClient", "download5", "print5", "prints", "RemoteAppClient", "templates" })
            {
                Assert.Equal(folder, await portal.Http.GetStringAsync($"/{folder}/file.txt"));
                // The same files must also be reachable under a /www/ prefix.
                Assert.Equal(folder, await portal.Http.GetStringAsync($"/www/{folder}/file.txt"));
            }
            // The ACME challenge folder is created here, so serving a dot-folder is checked as
            // well.
            Directory.CreateDirectory(Path.Combine(portal.WebRoot, ".well-known", "acme-challenge"));
            File.WriteAllText(Path.Combine(portal.WebRoot, ".well-known", "acme-challenge", "token"), "proof");
            Assert.Equal("proof", await portal.Http.GetStringAsync("/.well-known/acme-challenge/token"));
        }

        [Fact]
        public async Task TheLegacyLoadBalancerPathsAnswer503()
        {
            // Every method tried on the hb.exe paths, with or without the www and cgi-bin
            // prefixes, answers 503.
            foreach (var (method, path) in new[] { ("GET", "/hb.exe"), ("POST", "/www/cgi-bin/hb.exe"), ("PUT", "/cgi-bin/hb.exe"), ("DELETE", "/cgi-bin/hb.exe") })
            {
                var response = await portal.Http.SendAsync(new HttpRequestMessage(new HttpMethod(method), path));
                Assert.Equal(HttpStatusCode.ServiceUnavailable, response.StatusCode);
            }
        }

        [Fact]
        public async Task EveryResponseCarriesTheInstallationsHeaders()
        {
            // headers.bin holds name=value lines. A malformed line and a Content-Type line are
            // mixed in: the good headers must apply, and Content-Type must not override the
            // response's media type.
            File.WriteAllText(Path.Combine(portal.InstallPath, "Clients", "webserver", "headers.bin"),
                "X-Frame-Options=DENY\nContent-Type=text/evil\nAccess-Control-Allow-Origin=https://portal.example\nnot a header\n");
            File.WriteAllText(Path.Combine(portal.WebRoot, "software", "page.txt"), "x");

            // The paths cover a plain endpoint, a static file, a 503 path and a redirect, so the
            // headers are expected on each kind of response.
            foreach (var path in new[] { "/healthz", "/software/page.txt", "/hb.exe", "/healthz?ReturnUrl=/x" })
            {
                var response = await portal.Http.GetAsync(path);
                // Assert.Single also proves each configured header is sent exactly once, never
                // duplicated.
                Assert.Equal("DENY", Assert.Single(response.Headers.GetValues("X-Frame-Options")));
                Assert.Equal("https://portal.example", Assert.Single(response.Headers.GetValues("Access-Control-Allow-Origin")));
                Assert.NotEqual("text/evil", response.Content.Headers.ContentType?.MediaType);
            }

            // The file may name them in any case.
            File.WriteAllText(Path.Combine(portal.InstallPath, "Clients", "webserver", "headers.bin"), "access-control-allow-origin=https://portal.example\ncontent-type=text/evil\n");
            foreach (var path in new[] { "/healthz", "/healthz?ReturnUrl=/x" })
            {
                var response = await portal.Http.GetAsync(path);
                Assert.Equal("https://portal.example", Assert.Single(response.Headers.GetValues("Access-Control-Allow-Origin")));
                Assert.NotEqual("text/evil", response.Content.Headers.ContentType?.MediaType);
            }

            // Without an origin in the file, the portal allows its own.
            File.WriteAllText(Path.Combine(portal.InstallPath, "Clients", "webserver", "headers.bin"), "X-Frame-Options=DENY\n");
            Assert.Equal("https://localhost", Assert.Single((await portal.Http.GetAsync("/healthz")).Headers.GetValues("Access-Control-Allow-Origin")));
        }

        [Fact]
        public async Task AReturnUrlIsStrippedByARedirect()
        {
            // Both ReturnUrl and returnurl are removed, so the name match ignores case. The other
            // parameters keep their order, and the answer is a 302.
            var response = await portal.Http.GetAsync("/healthz?a=1&ReturnUrl=%2Fadmin&returnurl=x&b=2");
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            Assert.Equal("/healthz?a=1&b=2", response.Headers.Location.OriginalString);
        }

        [Fact]
        public void ThePublicUrlIsTheOneTheAdminToolLeavesInTheRegistry()
        {
            var expected = $"http://{Environment.MachineName.ToLowerInvariant()}:{portal.Port}";
            // Runs Wine's reg tool in the fixture's Wine environment. The query output must
            // contain the expected URL, compared without regard to case.
            var registry = portal.Run(new[] { "wine", "reg", "query", @"HKLM\SOFTWARE\RalleTo\JWTS", "/v", "WebPortalPublicUrl" }, portal.WineEnvironment);
            Assert.Matches(new Regex(Regex.Escape(expected), RegexOptions.IgnoreCase), registry);
            // The portal log must also record that the URL was set at startup.
            Assert.Contains("Public Web Portal URL updated (startup) to: " + expected, portal.PortalLog);
        }
    }
}
