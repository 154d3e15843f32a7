using OneLicense;
using WebPortal.Common.Models;

namespace WebPortal.Services
{
    /// <summary>
    /// Checks the product licence through the licence library when the portal starts and sets the
    /// licence state from its answer: the portal and its two-factor authentication are licensed
    /// only while the licence is currently valid.
    /// </summary>
    internal sealed class LicenseCheckService : IHostedService
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(nameof(LicenseCheckService));
        private readonly LicenseState licenseState;

        public LicenseCheckService(ILicenseState licenseState)
        {
            this.licenseState = (LicenseState)licenseState;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            var isValid = UnifiedLicense.Current.GetLicenseIsCurrentlyValid();
            licenseState.IsValid = isValid;
            licenseState.IsTwoFaValid = isValid;
            licenseState.Reason = isValid ? null : "No valid licence";
            log.Info($"Licence valid: {isValid}");
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
