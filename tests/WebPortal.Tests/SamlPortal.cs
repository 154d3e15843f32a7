/*
 * Portal fixture that runs a second portal against a separate SAML identity-provider process. The
 * constructor creates a self-signed RSA certificate and saves it as a password-protected PFX. It
 * then builds the provider project and starts it with its own URL, the certificate and the
 * portal's address, and polls the provider's metadata until it answers. Settings point the portal
 * at that metadata. Dispose kills the provider's process tree before the base cleanup runs.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace WebPortal.Tests
{
    /// <summary>
    /// A second portal, pointed at the SAML identity provider stand-in (stubs/SamlIdP, started
    /// with a certificate made here).
    /// </summary>
    public class SamlPortal : Portal
    {
        /// <summary>
        /// A field initializer runs before the constructor body, so the port is fixed before the
        /// provider is started with it.
        /// </summary>
        public readonly int IdPPort = FreePort();
        private Process idp;

        public SamlPortal()
        {
            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=Test identity provider", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
            File.WriteAllBytes(Path.Combine(Dir, "idp.pfx"), certificate.Export(X509ContentType.Pfx, "idp"));

            Run(new[] { "dotnet", "build", Path.Combine(RepoRoot, "stubs", "SamlIdP", "SamlIdP.csproj"), "-c", "Release", "-o", Path.Combine(Dir, "idp") });
            idp = Process.Start(new ProcessStartInfo("dotnet", new[] { Path.Combine(Dir, "idp", "SamlIdP.dll"), IdPUrl, Path.Combine(Dir, "idp.pfx"), "idp", $"http://127.0.0.1:{Port}" })
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // The handlers discard the redirected output. Reading both streams keeps the child
            // process from blocking once a pipe buffer fills.
            idp.OutputDataReceived += (s, e) => { };
            idp.ErrorDataReceived += (s, e) => { };
            idp.BeginOutputReadLine();
            idp.BeginErrorReadLine();
            var sw = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    // .Result wraps connection errors in AggregateException. These are swallowed
                    // only during the first minute and only while the provider is alive; after
                    // that the exception escapes and the fixture fails to construct.
                    if (Http.GetAsync($"{IdPUrl}/metadata").Result.IsSuccessStatusCode)
                        break;
                }
                catch (AggregateException) when (sw.Elapsed < TimeSpan.FromMinutes(1) && !idp.HasExited) { }
                Thread.Sleep(500);
            }
        }

        public string IdPUrl => $"http://127.0.0.1:{IdPPort}";

        protected override (string, string)[] Settings => new[]
        {
            ("Saml2__IdPMetadata", $"http://127.0.0.1:{IdPPort}/metadata"),
            ("Saml2__Issuer", "WebPortal"),
            ("Saml2__CertificateValidationMode", "None"),
            ("Saml2__RevocationMode", "NoCheck"),
        };

        public override void Dispose()
        {
            // Kill(true) ends the provider's child processes as well.
            idp?.Kill(true);
            base.Dispose();
        }
    }

    [CollectionDefinition(nameof(SamlPortal))]
    public class SamlPortalCollection : ICollectionFixture<SamlPortal> { }
}
