/*
 * Validates the host and the product installation, then builds and runs the web portal host.
 * Startup stops with an exception if the OS is not Windows, the install path is empty, or the
 * installed product is the unsupported variant. The builder then wires log4net logging, an
 * authentication policy scheme that picks cookie or Negotiate per request, SAML2, rate limiting,
 * session, antiforgery and two Kestrel listeners, and the app gets an ordered middleware pipeline.
 * Upload limits are stored in UploadedFileHelper's static state before the form and Kestrel
 * settings read them. Startup failures are logged as fatal and rethrown, and log4net shuts down
 * only after the host stops.
 */
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using AspNetCoreRateLimit;
using ITfoxtec.Identity.Saml2;
using ITfoxtec.Identity.Saml2.MvcCore.Configuration;
using ITfoxtec.Identity.Saml2.Schemas.Metadata;
using ITfoxtec.Identity.Saml2.Util;
using log4net;
using log4net.Config;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.Negotiate;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.Extensions.Options;
using SessionPrelaunch.Common;
using WebPortal;
using WebPortal.Common.Helpers;
using Product = Api.Product;
using WebPortal.Common.Models;
using WebPortal.Filters;
using WebPortal.Helpers;
using WebPortal.Middlewares;
using WebPortal.Models;
using WebPortal.Services;

/// <summary>
/// The main program class for the Web Portal.
/// </summary>
internal class Program
{
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    /// <param name="args">The command-line arguments.</param>
    /// <exception cref="PlatformNotSupportedException">Thrown when the application is run on an unsupported platform.</exception>
    /// <exception cref="ApplicationException">Thrown when the product installation is not found or an unsupported product is detected.</exception>
    private static void Main(string[] args)
    {
        // Setup log4net early for startup logging
        XmlConfigurator.ConfigureAndWatch(new FileInfo(Path.Combine(AppContext.BaseDirectory, "log4net.config")));
        // The lambdas below capture this logger and run per request inside app.Run, so it stays
        // usable until the finally block shuts log4net down after the host stops.
        var log = LogManager.GetLogger("Program");

        // The try covers both configuration and app.Run, so any exception that escapes startup or
        // the running host is logged as fatal and rethrown.
        try
        {
            // This check runs before any host exists, so the error reaches only the log4net logger
            // set up above and the exception ends the process.
            if (!OperatingSystem.IsWindows())
            {
                log.Error("The Web Application Portal can only run on Windows operating system.");
                throw new PlatformNotSupportedException("The Web Application Portal is only supported on Windows.");
            }

            // The rest of startup reads Product paths and ports, so an empty or whitespace install
            // path stops startup here rather than failing later with less clear errors.
            if (string.IsNullOrWhiteSpace(Product.InstallPath))
            {
                log.Error("Product installation path is not found. Please ensure the product is installed correctly.");
                throw new ApplicationException("The Web Application Portal requires an installation of Remote Access.");
            }

            if (Product.IsRemoteWork())
            {
                log.Error("Remote Work is not supported anymore. Please use Remote Access instead.");
                throw new ApplicationException("The Web Application Portal is not supported by this product.");
            }

            // As a Windows service the working directory is not the application folder, so the
            // content root is pinned to the executable's directory; null lets the builder keep its
            // usual default.
            var options = new WebApplicationOptions
            {
                Args = args,
                ContentRootPath = WindowsServiceHelpers.IsWindowsService()
                ? AppContext.BaseDirectory : null
            };

            var builder = WebApplication.CreateBuilder(options);
            // Keep startup and later framework logs consistent by using the same logging backend from the beginning.
            builder.Logging.ClearProviders();
            builder.Logging.AddLog4Net("log4net.config");

            log.Info("========================================");
            log.Info($"Starting {Product.Name} Web Portal, Version {Product.ProductVersion}");
            log.Info($"Environment: {builder.Environment.EnvironmentName}");
            log.Info($"Remote Access WebRootPath: {Product.WebRootPath}");

            // The setting is a nullable megabyte count; a missing key or a value that is not a
            // number falls back to the helper's default, and 50 means a 50 MB limit.
            var uploadLimit = builder.Configuration.GetValue<long?>("UploadSettings:MaxFileSizeInMegabytes") ?? UploadedFileHelper.DefaultMaxFileSizeInMegabytes;
            // Zero and negative values are rejected and replaced by the same default constant; the
            // warning text names 20 MB as a literal.
            if (uploadLimit <= 0)
            {
                log.Warn($"Invalid UploadSettings:MaxFileSizeInMegabytes value '{uploadLimit}', using default 20 MB.");
                uploadLimit = UploadedFileHelper.DefaultMaxFileSizeInMegabytes;
            }
            // This must run before FormOptions and Kestrel read UploadedFileHelper.MaxFileSize
            // below, because both take their limits from the helper's static state.
            UploadedFileHelper.ConfigureMaxFileSizeInMegabytes(uploadLimit);
            log.Info($"Configured maximum upload size: {UploadedFileHelper.MaxFileSizeInMegabytes} MB");

            // CustomSettings is bound here and read from request services by the scheme selector
            // and the Negotiate handler; it controls the external-only mode, Windows
            // authentication and the local-network 2FA bypass.
            builder.Services.Configure<CustomSettings>(builder.Configuration.GetSection("CustomSettings"));
            // The multipart body limit equals MaxFileSize, while Kestrel allows 64 KiB more, so
            // the form limit is reached first. For example, a MaxFileSize of 20,971,520 lets
            // Kestrel accept bodies up to 21,037,056.
            builder.Services.Configure<FormOptions>(options => {
                options.MultipartBodyLengthLimit = UploadedFileHelper.MaxFileSize;
            });
            // Only the client address and scheme headers are applied; host and prefix headers are
            // ignored.
            builder.Services.Configure<ForwardedHeadersOptions>(options =>
            {
                // Accepted only from the known proxies, by default this machine's (loopback)
                options.ForwardedHeaders = ForwardedHeaders.XForwardedFor | ForwardedHeaders.XForwardedProto;
            });

            // Pointing the default scheme at the policy scheme sends every authenticate, challenge
            // and forbid call through the selector below unless an endpoint names a scheme.
            builder.Services.AddAuthentication(options => {
                options.DefaultScheme = "FallbackScheme";
            })
                .AddPolicyScheme("FallbackScheme", "Windows or Cookie", options =>
                {
                    // The checks run in order and the first match wins. Negotiate is returned in
                    // exactly one place, and only when none of the earlier cookie cases matched.
                    // Every other request falls through to the cookie scheme.
                    options.ForwardDefaultSelector = context =>
                    {
                        log.Debug($"Selecting authentication scheme for {context.Request.Path}");
                        if (AuthenticationSchemeHelper.IsFaviconRequest(context))
                        {
                            return CookieAuthenticationDefaults.AuthenticationScheme;
                        }

                        // Special handling for SAML requests - always use cookies
                        if (AuthenticationSchemeHelper.IsSamlRequest(context))
                        {
                            return CookieAuthenticationDefaults.AuthenticationScheme;
                        }

                        // The settings are resolved inside the selector because it runs per
                        // request and has only the HttpContext's request services to work with.
                        var customSettings = context.RequestServices.GetRequiredService<IOptions<CustomSettings>>().Value;

                        // When external-only authentication is set, this returns before the
                        // Windows check, so no request is ever sent to Negotiate.
                        if (customSettings.AllowOnlyExternalAuthentication)
                        {
                            return CookieAuthenticationDefaults.AuthenticationScheme;
                        }

                        // Skip Negotiate scheme for automatic or form login requests
                        if (AuthenticationSchemeHelper.IsAutoOrFormLoginRequest(context))
                        {
                            return CookieAuthenticationDefaults.AuthenticationScheme;
                        }

                        // For protected requests use Negotiate scheme for Windows authentication
                        if (AuthenticationSchemeHelper.ShouldUseWindowsAuth(context, customSettings.EnableWindowsAuthentication))
                        {
                            // This is the only branch that starts Windows authentication. The
                            // helper decides from the request and the EnableWindowsAuthentication
                            // flag.
                            return NegotiateDefaults.AuthenticationScheme;
                        }

                        log.Debug($"Using Cookie authentication as default scheme.");
                        return CookieAuthenticationDefaults.AuthenticationScheme;
                    };
                })
                .AddCookie(CookieAuthenticationDefaults.AuthenticationScheme, options =>
                {
                    options.LoginPath = "/Account/Login";
                    options.LogoutPath = "/Account/Logout";
                    options.AccessDeniedPath = "/Account/AccessDenied";
                    // With sliding expiration the eight-hour ticket is reissued on requests made
                    // after more than half of its lifetime has passed, so an active user stays
                    // signed in.
                    options.ExpireTimeSpan = TimeSpan.FromHours(8);
                    options.SlidingExpiration = true;
                })
                .AddNegotiate(options =>
                {
                    // Configure Negotiate options
                    options.PersistKerberosCredentials = true;
                    // OnAuthenticated turns a successful Negotiate identity into an
                    // AuthenticatedUser saved with UserContext. It may then redirect to login, 2FA
                    // or password reset, or fail the authentication.
                    options.Events = new NegotiateEvents
                    {
                        OnAuthenticated = async context =>
                            {
                                try
                                {
                                    // The full identity name is passed to WindowsCredential.Read
                                    // and is split by the UserContext helpers into the domain and
                                    // user parts stored on the user.
                                    var usernameWithDomain = context.Principal.Identity?.Name;
                                    log.Debug($"Negotiate authentication succeeded for user: {context.Principal.Identity?.Name}");

                                    // Get the license state and environment information
                                    var licenseState = context.HttpContext.RequestServices.GetRequiredService<ILicenseState>();
                                    // The environment and license state feed
                                    // HandleTwoFactorAuthentication below, together with the
                                    // bypass flag.
                                    var env = context.HttpContext.RequestServices.GetRequiredService<IWebHostEnvironment>();
                                    var isDevelopment = env.IsDevelopment();
                                    var isTwoFaValid = licenseState.IsTwoFaValid;

                                    // The user object is built before the credential lookup so the
                                    // same instance can be saved to UserContext on every branch
                                    // that redirects.
                                    var user = new AuthenticatedUser()
                                    {
                                        AuthSource = NegotiateDefaults.AuthenticationScheme,
                                        Domain = UserContext.GetDomainName(usernameWithDomain),
                                        Username = UserContext.GetUserName(usernameWithDomain),
                                    };

                                    // A stored credential for this identity is required. When one
                                    // is found, its password is validated against the directory.
                                    // When none is found, the else branch sends the user to manual
                                    // login.
                                    if (WindowsCredential.Read(usernameWithDomain, out var domain, out var username, out var password))
                                    {
                                        user.Password = password;
                                        // On a validation failure the Negotiate result is failed
                                        // with a message and the handler returns before any 2FA or
                                        // password-expiry step.
                                        if (CredentialHelper.ValidateCredentials(user, out var isAdmin, out var isPasswordExpired))
                                        {
                                            user.IsAdmin = isAdmin;
                                            user.IsPasswordExpired = isPasswordExpired;
                                            user.IsWindowsCredentialsValidated = true;
                                        }
                                        else
                                        {
                                            log.Error($"Invalid credentials for user {domain}\\{username}");
                                            context.Fail($"Windows authentication must be configured for user {domain}\\{username}");
                                            return;
                                        }

                                        var customSettings = context.HttpContext.RequestServices.GetRequiredService<IOptions<CustomSettings>>().Value;
                                        var shouldBypassTwoFa = customSettings.TwoFaBypassForLocalNetwork;
                                        // The bypass starts from the setting and is then narrowed.
                                        // It stays true only when the client and server addresses
                                        // share a private subnet, so a false setting never
                                        // bypasses 2FA.
                                        if (shouldBypassTwoFa)
                                        {
                                            log.Debug($"Checking if 2FA bypass for local network is applicable for user {user.DomainLogin}");
                                            // Check if remote IP and local IP are on the same network
                                            var remoteIp = context.HttpContext.Connection.RemoteIpAddress;
                                            // UseForwardedHeaders runs before UseAuthentication in
                                            // the pipeline, so behind a known proxy
                                            // RemoteIpAddress here can be the forwarded client
                                            // address rather than the proxy's.
                                            var localIp = context.HttpContext.Connection.LocalIpAddress;
                                            shouldBypassTwoFa = IpAddressHelper.IsInSamePrivateSubnet(remoteIp, localIp);
                                            log.Debug($"Remote IP: {remoteIp}, Server IP: {localIp}, IsTwoFABypassForLocalNetwork: {shouldBypassTwoFa}");
                                        }

                                        // When the helper returns true, an error message takes
                                        // precedence over a 2FA redirect. Both save the partially
                                        // signed-in user first so the next page can continue. A
                                        // true result with both outputs empty falls through to
                                        // full sign-in.
                                        if (UserContext.HandleTwoFactorAuthentication(
                                                user,
                                                isDevelopment,
                                                isTwoFaValid,
                                                shouldBypassTwoFa,
                                                out var redirectUrl,
                                                out var errorMessage))
                                        {
                                            if (!string.IsNullOrEmpty(errorMessage))
                                            {
                                                UserContext.Save(context.HttpContext, user);
                                                context.Response.Redirect($"/Account/Login?error={errorMessage}");
                                                return;
                                            }
                                            if (!string.IsNullOrEmpty(redirectUrl))
                                            {
                                                UserContext.Save(context.HttpContext, user);
                                                context.Response.Redirect($"/MultiFactorAuth/{redirectUrl}");
                                                return;
                                            }
                                        }

                                        // This is reached only when no 2FA redirect or error
                                        // applied, so IsAuthenticated is set and saved before the
                                        // password-expiry check.
                                        user.IsAuthenticated = true;
                                        UserContext.Save(context.HttpContext, user);
                                        // The helper runs only when the directory did not already
                                        // report expiry. For example, expirationDays 0 or -2
                                        // redirects to the reset page, while 5 lets the request
                                        // continue.
                                        if (user.IsPasswordExpired ||
                                            (PasswordExpirationHelper.DisplayPasswordExpirationAlert(user.Domain, user.Username, out var expirationDays) && expirationDays <= 0))
                                        {
                                            log.Info($"Password has expired for user {user.DomainLogin}. Redirecting to ResetPassword.");
                                            context.Response.Redirect("/Account/ResetPassword");
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        // Without a stored credential the Windows identity alone
                                        // cannot sign the user in, so the user is saved
                                        // unauthenticated and sent to the form login.
                                        log.Warn($"Windows credentials not found in secure store for user: {usernameWithDomain}");

                                        // Only redirect if we're not already on the login page
                                        if (!context.Request.Path.StartsWithSegments("/Account/Login", StringComparison.OrdinalIgnoreCase))
                                        {
                                            // Redirect to manual login
                                            UserContext.Save(context.HttpContext, user);
                                            context.Response.Redirect("/Account/Login");
                                            return;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Any exception in the handler, including from credential
                                    // lookup or validation, is logged and turned into a failed
                                    // Negotiate result instead of escaping the request.
                                    log.Error("An error occurred during Negotiate authentication.", ex);
                                    context.Fail("An error occurred during Windows authentication. Please try again.");
                                }

                                await Task.CompletedTask;
                            },
                        OnAuthenticationFailed = context =>
                        {
                            // Handle Negotiate auth failures gracefully
                            var logger = context.HttpContext.RequestServices.GetRequiredService<ILogger<Program>>();
                            // The failure is only logged and the task completes without handling
                            // it, so the Negotiate handler's normal failure behavior continues.
                            logger.LogError("Negotiate authentication failed: {Exception}", context.Exception?.Message);
                            return Task.CompletedTask;
                        }
                    };
                });

            builder.Services.AddAuthorization(options =>
            {
                // Custom policy to allow anonymous access to health checks
                options.AddPolicy("HealthCheck", policy =>
                {
                    // The assertion always returns true, so any caller, signed in or not, meets
                    // this policy.
                    policy.RequireAssertion(context => true);
                });

                // Endpoints without an explicit policy use the default policy
                options.FallbackPolicy = options.DefaultPolicy;
            });

            // Add services to the container.
            builder.Services.AddControllersWithViews(options =>
            {
                // Add an API exception filter to the MVC options
                options.Filters.Add<ApiExceptionFilter>();
            });

            // Named options for the cookie scheme run against the same options object that
            // AddCookie configured, so these event handlers replace the default redirect behavior.
            builder.Services.Configure<CookieAuthenticationOptions>(CookieAuthenticationDefaults.AuthenticationScheme, options =>
            {
                try
                {
                    log.Debug("Configure Application Cookie events...");
                    // The redirect always targets the bare login path, dropping any return URL,
                    // and also applies to requests that would otherwise get a 401 from the cookie
                    // scheme.
                    options.Events.OnRedirectToLogin = context =>
                    {
                        context.Response.Redirect("/Account/Login");
                        // A completed Task<int> works as a completed Task here, the same as
                        // Task.CompletedTask in the next handler.
                        return Task.FromResult(0);
                    };
                    // After sign-in the user always lands on Home/Index rather than the page they
                    // first asked for.
                    options.Events.OnRedirectToReturnUrl = context =>
                    {
                        // Redirect to home or any other page after login
                        context.Response.Redirect("/Home/Index");
                        return Task.CompletedTask;
                    };
                }
                catch (Exception ex)
                {
                    log.Error("An error occurred while configuring Application Cookie events.", ex);
                    // Rethrowing lets a configuration error surface when the cookie options are
                    // first resolved, instead of leaving the default events in place.
                    throw;
                }
            });

            builder.Services.AddRazorPages();

            // The untyped registration provides IHttpClientFactory for the SAML metadata download,
            // and the typed client gives LocalApiService its own configured HttpClient.
            builder.Services.AddHttpClient();
            builder.Services.AddHttpClient<ILocalApiService, LocalApiService>();

            // The factory runs on first resolution of Saml2Configuration, not at startup, so the
            // metadata download and certificate loading happen then and their errors appear at
            // that point.
            builder.Services.AddSingleton(sp =>
            {
                try
                {
                    log.Debug("Configure SAML2...");
                    var configuration = sp.GetRequiredService<IConfiguration>();
                    var httpClientFactory = sp.GetRequiredService<IHttpClientFactory>();
                    var config = new Saml2Configuration();
                    // The "Saml2" section is bound first. The issuer is then added as an allowed
                    // audience so responses addressed to this service pass audience checks.
                    configuration.GetSection("Saml2").Bind(config);
                    config.AllowedAudienceUris.Add(config.Issuer);

                    // Load the signing certificate from file, or from the local machine store by thumbprint
                    if (!string.IsNullOrWhiteSpace(builder.Configuration["Saml2:SigningCertificateFile"]) && !string.IsNullOrEmpty(builder.Configuration["Saml2:SigningCertificatePassword"]))
                    {
                        var certificateFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, builder.Configuration["Saml2:SigningCertificateFile"]);
                        config.SigningCertificate = CertificateUtil.Load(certificateFile, builder.Configuration["Saml2:SigningCertificatePassword"]!);
                    }
                    else if (!string.IsNullOrWhiteSpace(builder.Configuration["Saml2:SigningCertificateThumbprint"]))
                    {
                        config.SigningCertificate = CertificateUtil.Load(StoreName.My, StoreLocation.LocalMachine, X509FindType.FindByThumbprint, builder.Configuration["Saml2:SigningCertificateThumbprint"]!);
                    }

                    // A configured validation certificate file is resolved against the application
                    // directory. Once one is added, the metadata certificates below are not used.
                    if (!string.IsNullOrWhiteSpace(builder.Configuration["Saml2:SignatureValidationCertificateFile"]))
                    {
                        var validationFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, builder.Configuration["Saml2:SignatureValidationCertificateFile"]);
                        config.SignatureValidationCertificates.Add(CertificateUtil.Load(validationFile));
                    }

                    // Read and check IDP metadata
                    var entityDescriptor = new EntityDescriptor();
                    // The metadata is downloaded synchronously. A missing IdPMetadata key makes
                    // the Uri constructor throw, which the catch block logs and rethrows.
                    entityDescriptor.ReadIdPSsoDescriptorFromUrlAsync(httpClientFactory, new Uri(builder.Configuration["Saml2:IdPMetadata"]!)).Wait();

                    // Configured destinations take precedence; otherwise the first single sign-on
                    // and logout locations listed in the metadata are used, and First throws if
                    // the metadata lists none.
                    if (config.SingleSignOnDestination == null)
                    {
                        config.SingleSignOnDestination = entityDescriptor.IdPSsoDescriptor.SingleSignOnServices.First().Location;
                    }
                    if (config.SingleLogoutDestination == null)
                    {
                        config.SingleLogoutDestination = entityDescriptor.IdPSsoDescriptor.SingleLogoutServices.First().Location;
                    }
                    // The identity provider's signing certificates from the metadata are used only
                    // when no validation certificate was configured.
                    if (config.SignatureValidationCertificates == null || config.SignatureValidationCertificates.Count == 0)
                    {
                        config.SignatureValidationCertificates.AddRange(entityDescriptor.IdPSsoDescriptor.SigningCertificates);
                    }

                    return config;
                }
                catch (Exception ex)
                {
                    log.Error("An error occurred while configuring SAML2.", ex);
                    throw;
                }
            });

            // The memory cache backs the in-memory rate limit policy and counter stores registered
            // below.
            builder.Services.AddMemoryCache();

            // Configure IP rate limiting options from configuration
            builder.Services.Configure<IpRateLimitOptions>(builder.Configuration.GetSection("IpRateLimiting"));
            builder.Services.AddSingleton<IRateLimitConfiguration, RateLimitConfiguration>();

            // In-memory storage for rate limit counters/policies
            builder.Services.AddInMemoryRateLimiting();
            builder.Services.AddSingleton<IIpPolicyStore, MemoryCacheIpPolicyStore>();
            builder.Services.AddSingleton<IRateLimitCounterStore, MemoryCacheRateLimitCounterStore>();

            // Add license validation services
            builder.Services.AddSingleton<ILicenseState>(sp => new LicenseState(true, true, null));
            builder.Services.AddHostedService<LicenseCheckService>();

            // Web portal URL service, shared as singleton and also run as a hosted service
            builder.Services.AddSingleton<WebPortalUrlService>();
            // Both registrations forward to the single WebPortalUrlService, so the interface and
            // the hosted service use the same instance rather than separate copies.
            builder.Services.AddSingleton<IWebPortalUrlService>(sp => sp.GetRequiredService<WebPortalUrlService>());
            builder.Services.AddHostedService(sp => sp.GetRequiredService<WebPortalUrlService>());
            // Session state needs an IDistributedCache, and the in-memory one keeps it in this
            // process, so it is lost on restart.
            builder.Services.AddDistributedMemoryCache();

            // The header name lets script calls send the token without a form field, and the
            // Strict SameSite setting keeps the antiforgery cookie off cross-site requests.
            builder.Services.AddAntiforgery(options =>
            {
                options.FormFieldName = "__RequestVerificationToken";
                options.HeaderName = "X-CSRF-TOKEN";
                options.Cookie.Name = "X-CSRF-TOKEN-COOKIE";
                options.Cookie.SameSite = SameSiteMode.Strict;
            });

            // The session expires after six idle hours while the auth cookie slides over eight, so
            // a signed-in user can return after seven hours with an empty session.
            builder.Services.AddSession(options => {
                options.IdleTimeout = TimeSpan.FromHours(6);
                options.Cookie.HttpOnly = true;
                // Over plain HTTP the session cookie is sent without the Secure flag; over HTTPS
                // it gets one.
                options.Cookie.SecurePolicy = CookieSecurePolicy.SameAsRequest;
                options.Cookie.IsEssential = true;
            });

            builder.Services.AddHealthChecks();

            // The public port listens on every interface, while the second port binds only to
            // loopback so internal API calls are not reachable from other machines.
            builder.WebHost.UseKestrel(options =>
            {
                var httpPort = Product.WebPortalPublicPort;
                var localPort = Product.WebPortalLocalPort;

                // Listen for HTTP connections
                options.ListenAnyIP(httpPort);

                // Local-only listener for internal calls from the portal process
                options.ListenLocalhost(localPort);

                log.Info($"Running Kestrel web server on HTTP port {httpPort}");
                log.Info($"Running Kestrel web server on local-only HTTP port {localPort} for internal API calls.");

                // Increase the maximum request body size to handle large file uploads and metadata
                options.Limits.MaxRequestBodySize = UploadedFileHelper.MaxFileSize + 64 * 1024; // Keep some overhead for multipart form metadata

                // This process check runs once, while Kestrel is configured; it only logs a
                // warning, and startup continues either way.
                if (Process.GetProcessesByName("HTML5service").Length == 0)
                {
                    log.Warn("Remote Access web server is not forwarding requests from the web portal.");
                }
            });

            // The service name takes effect only when the process runs as a Windows service;
            // otherwise the host runs as a console app.
            builder.Host.UseWindowsService(configure =>
            {
                configure.ServiceName = "Web Portal Service";
            });

            // Clearing providers again removes any added since the first reset, leaving log4net as
            // the only logging backend when the host is built.
            builder.Logging.ClearProviders();
            builder.Logging.AddLog4Net("log4net.config");

            // Service registration ends here; the order of the Use calls below is the order in
            // which each request passes through the middleware.
            var app = builder.Build();

            // Custom middleware for response headers, first so that every response carries them,
            // static files and the early answers below included
            app.UseMiddleware<CustomHeadersMiddleware>();

            // Block legacy hb.exe endpoints, except GET and POST requests on /cgi-bin/hb.exe.
            app.Use(async (context, next) =>
            {
                // For example, GET /hb.exe and PUT /cgi-bin/hb.exe get a 503, while POST
                // /cgi-bin/hb.exe passes; HEAD is not GET, so it is blocked as well.
                var isLegacyLb = context.Request.Path.Equals("/hb.exe", StringComparison.OrdinalIgnoreCase) ||
                                 context.Request.Path.Equals("/cgi-bin/hb.exe", StringComparison.OrdinalIgnoreCase) ||
                                 context.Request.Path.Equals("/www/cgi-bin/hb.exe", StringComparison.OrdinalIgnoreCase);
                var isLegacyLbPost = context.Request.Path.Equals(
                                        "/cgi-bin/hb.exe",
                                        StringComparison.OrdinalIgnoreCase)
                                       && (HttpMethods.IsGet(context.Request.Method) ||
                                           HttpMethods.IsPost(context.Request.Method));

                if (isLegacyLb && !isLegacyLbPost)
                {
                    // The block writes its own 503 and does not call next, so nothing later runs,
                    // but the custom headers registered first still apply.
                    log.Warn($"Request blocked on legacy endpoint {context.Request.Path}");
                    context.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
                    context.Response.ContentType = "text/plain; charset=utf-8";
                    await context.Response.WriteAsync("Service unavailable");
                    return;
                }

                await next();
            });

            // Configure the HTTP request pipeline.
            if (!app.Environment.IsDevelopment())
            {
                // In Development the detailed exception page and no HSTS are used; elsewhere
                // unhandled errors re-execute at /Error.
                app.UseExceptionHandler("/Error");
                app.UseHsts();                
            }

            // Routing runs before the static file middleware, so an endpoint is already selected
            // when the file handlers run.
            app.UseRouting();
            app.UseStaticFiles();

            // Serve web root files with forward-slash request path (e.g. /jquery/...)
            if (Directory.Exists(Product.WebRootPath))
            {
                // The product web root is served at the site root after the app's own wwwroot, so
                // a file at the same path in wwwroot is served first.
                app.UseStaticFiles(new StaticFileOptions
                {
                    FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(Product.WebRootPath),
                    RequestPath = ""
                });

                // Serve /www/* directly from Remote Access\launcher\www
                app.UseStaticFiles(new StaticFileOptions
                {
                    FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(Product.WebRootPath),
                    RequestPath = "/www"
                });

                // Also serve alternate client folder naming if present on some installs
                var odClientPath = Path.Combine(Product.WebRootPath, "ConnectionClient");
                // Each of these folder mappings is added only if the folder exists at startup; a
                // folder created later is not served until the app restarts.
                if (Directory.Exists(odClientPath))
                {
                    app.UseStaticFiles(new StaticFileOptions
                    {
                        FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(odClientPath),
                        RequestPath = "/ConnectionClient"
                    });
                }

                // Serve download helper folders directly from Remote Access\launcher
                var download5Path = Path.Combine(Product.WebRootPath, "download5");
                if (Directory.Exists(download5Path))
                {
                    app.UseStaticFiles(new StaticFileOptions
                    {
                        FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(download5Path),
                        RequestPath = "/download5"
                    });
                }

                var print5Path = Path.Combine(Product.WebRootPath, "print5");
                if (Directory.Exists(print5Path))
                {
                    app.UseStaticFiles(new StaticFileOptions
                    {
                        FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(print5Path),
                        RequestPath = "/print5"
                    });
                }

                var printsPath = Path.Combine(Product.WebRootPath, "prints");
                if (Directory.Exists(printsPath))
                {
                    app.UseStaticFiles(new StaticFileOptions
                    {
                        FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(printsPath),
                        RequestPath = "/prints"
                    });
                }

                var remoteAppClientPath = Path.Combine(Product.WebRootPath, "RemoteAppClient");
                if (Directory.Exists(remoteAppClientPath))
                {
                    app.UseStaticFiles(new StaticFileOptions
                    {
                        FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(remoteAppClientPath),
                        RequestPath = "/RemoteAppClient"
                    });
                }

                var softwarePath = Path.Combine(Product.WebRootPath, "software");
                if (Directory.Exists(softwarePath))
                {
                    app.UseStaticFiles(new StaticFileOptions
                    {
                        FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(softwarePath),
                        RequestPath = "/software"
                    });
                }

                var templatesPath = Path.Combine(Product.WebRootPath, "templates");
                if (Directory.Exists(templatesPath))
                {
                    app.UseStaticFiles(new StaticFileOptions
                    {
                        FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(templatesPath),
                        RequestPath = "/templates"
                    });
                }

                // Serve well-known directory for ACME HTTP-01 challenges (Let's Encrypt)
                var wellKnownPath = Path.Combine(Product.WebRootPath, ".well-known");
                // The folder is created if missing so the mapping always has a root before any
                // challenge file is placed.
                if (!Directory.Exists(wellKnownPath))
                {
                    Directory.CreateDirectory(wellKnownPath);
                }
                app.UseStaticFiles(new StaticFileOptions
                {
                    FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(wellKnownPath),
                    RequestPath = "/.well-known",
                    ServeUnknownFileTypes = true  // Allow ACME challenge files without extensions
                });
            }

            // Respect X-Forwarded-* headers set by upstream reverse proxies
            app.UseForwardedHeaders();

            // Configure the HTTP request middleware pipeline.
            app.UseAuthentication();
            // The SAML2 middleware sits after authentication, and session follows it so handlers
            // after this point can read session state.
            app.UseSaml2();
            app.UseSession();
            app.UseAuthorization();

            // Custom middleware to remove returnUrl from cookie authentication
            app.UseMiddleware<RemoveReturnUrlMiddleware>();

            // Map Razor Pages for functional pages
            app.MapRazorPages();

            // Map single health check endpoint
            app.MapHealthChecks("/healthz")
                .WithName("HealthCheck")
                .AllowAnonymous();

            // Map the default MVC controller route for API endpoints
            app.MapControllerRoute(
                name: "default",
                pattern: "{controller=Home}/{action=Index}/{id?}");


            // Status code pages handle responses that leave later middleware with an error status
            // and no body. The two machine paths are skipped so their callers get the raw status.
            app.UseStatusCodePages(async context =>
            {
                // Skip redirect for machine callers: the health check, and the RemoteApp
                // configuration that other portals post
                if (context.HttpContext.Request.Path.Equals("/healthz", StringComparison.OrdinalIgnoreCase)
                    || context.HttpContext.Request.Path.Equals("/RemoteApp", StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                // Only an unauthenticated 401 becomes a redirect to AccessDenied; other error
                // statuses pass through with no body written.
                if (context.HttpContext.Response.StatusCode == StatusCodes.Status401Unauthorized)
                {
                    if (!context.HttpContext.User.Identity.IsAuthenticated)
                        context.HttpContext.Response.Redirect("/Account/AccessDenied");
                }
                await Task.CompletedTask;
            });

            // Apply IP rate limiting (only effective if enabled in IpRateLimiting options)
            app.UseIpRateLimiting();

            // Run blocks until the host shuts down, for example on a service stop, and only then
            // does control reach the finally block.
            app.Run();
        }
        catch (Exception ex)
        {
            // Startup and runtime failures are logged as fatal and rethrown, so the process still
            // exits with the original exception.
            log.Fatal("A fatal error occurred during application startup.", ex);
            throw;
        }
        finally
        {
            // Shutting log4net down flushes and closes its appenders so the final fatal entry is
            // written before the process exits.
            LogManager.Shutdown();
        }
    }
}
