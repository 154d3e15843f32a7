/*
 * These tests drive the running portal over HTTP, either through Browser sessions that sign in
 * with the form or through the fixture's shared client. They check page markup, status codes,
 * headers and the portal's log. xUnit hands every test class in the collection the same Portal
 * instance, so all these tests share one installation. Two tests replace AppControl.ini while the
 * portal runs and put its earlier text back in finally blocks. The rewritten file changes the
 * portal's answers at once, so it is read from disk while requests are served, and later tests
 * must see the file as it was.
 */
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace WebPortal.Tests
{
    /// <summary>
    /// The application portal's jobs, over HTTP against the portal under Wine, with the local API
    /// service's stand-in answering from the installation's servers (no farm.json: this machine).
    /// </summary>
    [Collection(nameof(Portal))]
    public class AppPortalTests
    {
        /// <summary>
        /// This is the one fixture instance for the whole collection, so its installation, ports
        /// and log are shared with the other tests in it.
        /// </summary>
        private readonly Portal portal;

        public AppPortalTests(Portal portal)
        {
            this.portal = portal;
        }

        [Fact]
        public async Task TheHomePageListsTheApplicationsAssignedToTheUserByCategory()
        {
            var appControl = Path.Combine(portal.InstallPath, "UserDesktop", "files", "AppControl.ini");
            // The current text is kept so that the finally block can restore it even when an
            // assertion fails.
            var before = File.ReadAllText(appControl);
            try
            {
                // Worked case for bob. App6 lists winedom\Bob, which differs in case from the
                // sign-in WINEDOM and bob, so it is expected to match. App7 lists only alice, so
                // it is left out. App8 has all_users=yes, so it is shown. The expected home page
                // is therefore Notepad and Paint, in section order.
                File.WriteAllText(appControl, "[Security]\r\nnoweb4admin=no\r\n" +
                    "[App6]\r\nappname=Notepad\r\npath=C:\\notepad.exe\r\nusers=winedom\\Bob;WINEDOM\\carol\r\nfolder=Office\r\n" +
                    "[App7]\r\nappname=Calc\r\npath=C:\\calc.exe\r\nusers=WINEDOM\\alice\r\nfolder=Tools\r\n" +
                    "[App8]\r\nappname=Paint\r\npath=C:\\paint.exe\r\nall_users=yes\r\n");

                var bob = new Browser(portal.Port);
                await bob.SignIn("WINEDOM", "bob", "secret");
                var page = await bob.Get("/");
                // The regex captures the text of every element whose class is application.
                // Assert.Equal compares sequences, so the order must match the section order as
                // well.
                Assert.Equal(new[] { "Notepad", "Paint" }, Regex.Matches(page, "class=\"application\"[^>]*>([^<]+)<").Select(m => m.Groups[1].Value));
                // Calc's folder Tools must not appear anywhere, because the category links come
                // only from the user's own applications.
                Assert.Contains("category=Office", page);
                Assert.DoesNotContain("Tools", page);
                // Paint has no folder, so filtering on Office keeps Notepad alone.
                var office = await bob.Get("/Home/Index?category=Office");
                Assert.Equal(new[] { "Notepad" }, Regex.Matches(office, "class=\"application\"[^>]*>([^<]+)<").Select(m => m.Groups[1].Value));

                // A visitor who has not signed in is asked to.
                var visitor = new Browser(portal.Port);
                // Browser follows no redirect, so the sign-in redirect stays in the response and
                // its target is read from Location.
                await visitor.Get("/");
                Assert.Contains("/Account/Login", visitor.Location);
            }
            finally
            {
                // The restore runs even when the test fails, so later tests get the installation's
                // own file back.
                File.WriteAllText(appControl, before);
            }
        }

        [Fact]
        public async Task LaunchIsRefusedWhileTheLicenceIsNotValid()
        {
            var bob = new Browser(portal.Port);
            await bob.SignIn("WINEDOM", "bob", "secret");
            // The antiforgery token is scraped from the home page with the same pattern PostForm
            // uses. It goes in the X-CSRF-TOKEN header because the body is JSON, not a form.
            var token = Regex.Match(await bob.Get("/"), "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;

            var launch = new HttpRequestMessage(HttpMethod.Post, "/Launch")
            {
                Content = new StringContent("{\"SectionName\":\"App8\",\"ApplicationName\":\"Paint\",\"AccessMode\":\"HTML5\"}", Encoding.UTF8, "application/json")
            };
            launch.Headers.Add("X-CSRF-TOKEN", token);
            // Sending through bob's own client carries his sign-in cookie, so the refusal comes
            // from the licence check and not from being signed out.
            var response = await bob.Http.SendAsync(launch);

            // The licence stand-in answers that there is no valid licence, and the portal, not in
            // Development, refuses the launch.
            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
            // PortalLog reads the whole log file at the moment of the call, so the line has
            // already been written by this request.
            Assert.Contains("Licence valid: False", portal.PortalLog);
        }

        [Fact]
        public async Task TheLoadingPageIsShownAndTheContrastModeIsKeptInACookie()
        {
            // GetStringAsync throws on any non-success status, including a redirect to sign-in, so
            // this also shows that the page needs no sign-in.
            Assert.Contains("Loading", await portal.Http.GetStringAsync("/Loading"));

            var response = await portal.Http.PostAsync("/Home/SetContrastMode", new StringContent("{\"IsActive\":true}", Encoding.UTF8, "application/json"));
            // GetValues throws when no Set-Cookie header is present, so a missing cookie also
            // fails the test.
            Assert.Contains(response.Headers.GetValues("Set-Cookie"), c => c.StartsWith("contrastMode=on"));
            response = await portal.Http.PostAsync("/Home/SetContrastMode", new StringContent("{\"IsActive\":false}", Encoding.UTF8, "application/json"));
            Assert.Contains(response.Headers.GetValues("Set-Cookie"), c => c.StartsWith("contrastMode=off"));
        }

        [Fact]
        public async Task TheConnectionClientGetsItsServerFromTheLocalApi()
        {
            var body = "{\"Domain\":\"DOM\",\"Login\":\"bob\",\"Password\":\"secret\"}";

            // The same body without the client-type header must be refused with 403.
            var refused = await portal.Http.PostAsync("/Select", new StringContent(body, Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);

            var request = new HttpRequestMessage(HttpMethod.Post, "/Select") { Content = new StringContent(body, Encoding.UTF8, "application/json") };
            request.Headers.Add("X-Client-Type", "ConnectionClient");
            var response = await portal.Http.SendAsync(request);
            // Wine's LogonUser takes any password, so a refused one cannot be shown here.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var parts = (await response.Content.ReadAsStringAsync()).Split('|');
            Assert.Equal(3, parts.Length);
            Assert.Equal("127.0.0.1", parts[1]);
            Assert.True(int.Parse(parts[2]) > 0);
        }

        [Fact]
        public async Task TheLegacyLoadBalancerAnswersFromTheLocalApi()
        {
            // action=lb answers the bare address, while srvassigned answers two pipe-separated
            // fields.
            Assert.Equal("127.0.0.1", await portal.Http.GetStringAsync("/cgi-bin/hb.exe?action=lb&l=bob&d=DOM"));
            Assert.Equal("local|127.0.0.1", await portal.Http.GetStringAsync("/cgi-bin/hb.exe?action=srvassigned&l=bob&d=DOM"));

            // An old client posts its form as text/plain.
            var plain = await portal.Http.PostAsync("/cgi-bin/hb.exe", new StringContent("action=lb&l=bob&d=DOM", Encoding.UTF8, "text/plain"));
            Assert.Equal("127.0.0.1", await plain.Content.ReadAsStringAsync());

            var appControl = Path.Combine(portal.InstallPath, "UserDesktop", "files", "AppControl.ini");
            var before = File.ReadAllText(appControl);
            try
            {
                // The whole file is replaced by a single Security section that turns GET off for
                // this endpoint.
                File.WriteAllText(appControl, "[Security]\r\ndisable_getrequests_webportal=yes\r\n");
                // GetStringAsync would throw on an error status, so the refusal comes back as body
                // text with a success status.
                Assert.StartsWith("Error: GET is disabled", await portal.Http.GetStringAsync("/cgi-bin/hb.exe?action=lb&l=bob&d=DOM"));
                // A form-encoded POST with the same fields is still answered while GET is
                // disabled.
                var posted = await portal.Http.PostAsync("/cgi-bin/hb.exe", new FormUrlEncodedContent(new Dictionary<string, string> { ["action"] = "lb", ["l"] = "bob", ["d"] = "DOM" }));
                Assert.Equal("127.0.0.1", await posted.Content.ReadAsStringAsync());
            }
            finally
            {
                File.WriteAllText(appControl, before);
            }
        }
    }
}
