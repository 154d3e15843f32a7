// Stand-in for the SAML 2.0 identity provider that the web portal (004) is pointed at with
// Saml2:IdPMetadata: another program in a real installation. On ITfoxtec.Identity.Saml2, it
// publishes its metadata, asks for the user of each authentication request and answers the
// portal with a response signed by its certificate, and starts a single logout of a user.
//   dotnet SamlIdP.dll <its base URL> <certificate .pfx> <pfx password> <portal base URL>
using ITfoxtec.Identity.Saml2;
using ITfoxtec.Identity.Saml2.Schemas;
using ITfoxtec.Identity.Saml2.Schemas.Metadata;
using Microsoft.IdentityModel.Tokens.Saml2;
using System.Collections.Specialized;
using System.Net;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;

var baseUrl = args[0].TrimEnd('/');
var portalUrl = args[3].TrimEnd('/');
var config = new Saml2Configuration
{
    Issuer = baseUrl,
    SigningCertificate = X509CertificateLoader.LoadPkcs12FromFile(args[1], args[2]),
};

var builder = WebApplication.CreateBuilder();
builder.WebHost.UseUrls(baseUrl);
var app = builder.Build();

app.MapGet("/metadata", () =>
{
    var entityDescriptor = new EntityDescriptor(config)
    {
        ValidUntil = 365,
        IdPSsoDescriptor = new IdPSsoDescriptor
        {
            SigningCertificates = new[] { config.SigningCertificate },
            SingleSignOnServices = new[] { new SingleSignOnService { Binding = ProtocolBindings.HttpRedirect, Location = new Uri(baseUrl + "/sso") } },
            SingleLogoutServices = new[] { new SingleLogoutService { Binding = ProtocolBindings.HttpPost, Location = new Uri(baseUrl + "/slo") } },
            NameIDFormats = new[] { NameIdentifierFormats.Persistent },
        },
    };
    return Results.Content(new Saml2Metadata(entityDescriptor).CreateMetadata().ToXml(), "application/samlmetadata+xml");
});

// The authentication request (redirect binding): a form asks who signs in.
app.MapGet("/sso", (HttpRequest request) =>
{
    var authnRequest = ReadAuthnRequest(request, out _);
    return Results.Content($"<form method=\"post\" action=\"/sso{WebUtility.HtmlEncode(request.QueryString.Value)}\">"
        + $"<p>{WebUtility.HtmlEncode(authnRequest.Issuer)}</p><input name=\"user\" /><button type=\"submit\">Sign in</button></form>", "text/html");
});

// The user's answer: a signed response for him, posted by the browser to the portal.
app.MapPost("/sso", (HttpRequest request) =>
{
    var authnRequest = ReadAuthnRequest(request, out var requestBinding);
    var user = request.Form["user"].ToString();
    var response = new Saml2AuthnResponse(config)
    {
        InResponseTo = authnRequest.Id,
        Status = Saml2StatusCodes.Success,
        Destination = authnRequest.AssertionConsumerServiceUrl ?? new Uri(portalUrl + "/Saml/acs"),
        NameId = new Saml2NameIdentifier(user, NameIdentifierFormats.Persistent),
        ClaimsIdentity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, user), new Claim(ClaimTypes.Name, user) }),
    };
    response.CreateSecurityToken(authnRequest.Issuer, subjectConfirmationLifetime: 5, issuedTokenLifetime: 60);
    return Results.Content(new Saml2PostBinding { RelayState = requestBinding.RelayState }.Bind(response).PostContent, "text/html");
});

// Single logout of a user started here: a signed logout request sent to the portal.
app.MapGet("/logout", (string user) =>
{
    var logoutRequest = new Saml2LogoutRequest(config)
    {
        Destination = new Uri(portalUrl + "/Saml/SingleLogout"),
        NameId = new Saml2NameIdentifier(user, NameIdentifierFormats.Persistent),
    };
    return Results.Redirect(new Saml2RedirectBinding().Bind(logoutRequest).RedirectLocation.OriginalString);
});

// The portal's answer to the logout: the browser is sent on to its logged-out page with the
// outcome, a signed logout response.
app.MapPost("/slo", (HttpRequest request) =>
{
    var portalResponse = new Saml2LogoutResponse(config);
    new Saml2PostBinding().ReadSamlResponse(ToGeneric(request, request.Form), portalResponse);
    var response = new Saml2LogoutResponse(config)
    {
        InResponseTo = portalResponse.InResponseTo,
        Status = portalResponse.Status,
        Destination = new Uri(portalUrl + "/Saml/LoggedOut"),
    };
    return Results.Redirect(new Saml2RedirectBinding().Bind(response).RedirectLocation.OriginalString);
});

app.Run();

Saml2AuthnRequest ReadAuthnRequest(HttpRequest request, out Saml2RedirectBinding binding)
{
    binding = new Saml2RedirectBinding();
    var authnRequest = new Saml2AuthnRequest(config);
    binding.ReadSamlRequest(ToGeneric(request, null), authnRequest);
    return authnRequest;
}

ITfoxtec.Identity.Saml2.Http.HttpRequest ToGeneric(HttpRequest request, IFormCollection form)
{
    var query = new NameValueCollection();
    foreach (var item in request.Query)
        query.Add(item.Key, item.Value.ToString());
    var fields = new NameValueCollection();
    foreach (var item in form ?? (IEnumerable<KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues>>)Array.Empty<KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues>>())
        fields.Add(item.Key, item.Value.ToString());
    return new ITfoxtec.Identity.Saml2.Http.HttpRequest { Method = form == null ? "GET" : "POST", QueryString = request.QueryString.Value, Query = query, Form = fields };
}
