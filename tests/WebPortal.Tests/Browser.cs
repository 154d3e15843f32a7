using System.Net;
using System.Text.RegularExpressions;

namespace WebPortal.Tests
{
    /// <summary>
    /// A browser on the portal: keeps its cookies, follows no redirect, and comes through a reverse
    /// proxy from an Internet address (X-Forwarded-For), so the portal signs it in with its form and
    /// cookie rather than with Windows sign-in, which it offers to this machine's own addresses.
    /// </summary>
    public sealed class Browser
    {
        public readonly CookieContainer Cookies = new CookieContainer();
        public readonly HttpClient Http;
        public HttpResponseMessage Last;

        public Browser(int port, string forwardedFor = "203.0.113.7")
        {
            Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = Cookies }) { BaseAddress = new Uri($"http://127.0.0.1:{port}") };
            if (forwardedFor != null)
                Http.DefaultRequestHeaders.Add("X-Forwarded-For", forwardedFor);
        }

        public async Task<string> Get(string path)
        {
            Last = await Http.GetAsync(path);
            return await Last.Content.ReadAsStringAsync();
        }

        /// <summary>Posts the fields with the antiforgery token of the form at formPath.</summary>
        public async Task<string> PostForm(string formPath, string path, params (string, string)[] fields)
        {
            var token = Regex.Match(await Get(formPath), "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            return await Post(path, fields.Append(("__RequestVerificationToken", token)).ToArray());
        }

        public async Task<string> Post(string path, params (string, string)[] fields)
        {
            Last = await Http.PostAsync(path, new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2))));
            return await Last.Content.ReadAsStringAsync();
        }

        /// <summary>Submits the form of the page, as its script would, with its hidden fields.</summary>
        public Task<string> SubmitForm(string page)
        {
            var action = WebUtility.HtmlDecode(Regex.Match(page, "<form[^>]* action=\"([^\"]+)\"").Groups[1].Value);
            var fields = Regex.Matches(page, "<input[^>]* name=\"([^\"]+)\"[^>]* value=\"([^\"]*)\"")
                .Select(m => (m.Groups[1].Value, WebUtility.HtmlDecode(m.Groups[2].Value))).ToArray();
            return Post(action, fields);
        }

        public string Location => Last.Headers.Location?.OriginalString;

        public Task<string> SignIn(string domain, string username, string password, bool rememberMe = false)
        {
            return PostForm("/Account/FormLogin", "/Account/Login", ("Login.Domain", domain), ("Login.Username", username), ("Login.Password", password), ("Login.RememberMe", rememberMe ? "true" : "false"));
        }

        public bool IsSignedIn => Cookies.GetAllCookies().Any(c => c.Name == ".AspNetCore.Cookies" && !c.Expired);
    }
}
