using System;
using System.Threading;
using System.Threading.Tasks;
using Ardalis.GuardClauses;

namespace Core.Licensing
{
    /// <summary>
    /// Responsible for managing the device and licensing.
    /// </summary>
    public class LicenseManager : ILicenseManager
    {
        private readonly IDeviceManager m_deviceManager;
        private readonly ILicenseFile m_licenseFile;

        /// <summary>
        /// Gets the details from the license file.
        /// </summary>
        public License License { get; }

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="deviceManager"></param>
        /// <param name="licenseFile"></param>
        public LicenseManager(IDeviceManager deviceManager, ILicenseFile licenseFile)
        {
            Guard.Against.Null(licenseFile, nameof(licenseFile));
            Guard.Against.Null(deviceManager, nameof(deviceManager));

            m_deviceManager = deviceManager;
            m_licenseFile = licenseFile;
            // Starts empty, so the application is in trial mode until InitAsync loads a valid
            // license.
            License = new License();
        }

        /// <summary>
        /// Gets the device id.
        /// </summary>
        public string DeviceId => m_deviceManager.GetDeviceId();

        /// <summary>
        /// Loads the license from disk using file path set in constructor.
        /// </summary>
        public async Task InitAsync(CancellationToken token = default)
        {
            try
            {
                // Any failure, such as a malformed file or a device id error, is swallowed and the
                // license stays unlicensed.
                await License.LoadAsync(m_licenseFile, DeviceId, token).ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Indicates if a specific license feature was authorized.
        /// </summary>
        /// <param name="feature">The license feature to determine if it is authorized.</param>
        /// <returns>True if the feature is authorized; otherwise, this method will return false.</returns>
        public bool IsFeatureLicensed(string feature)
        {
            // A feature that is absent from the license counts as not licensed.
            return License.Features.ContainsKey(feature) && License.Features[feature];
        }

        /// <summary>
        /// Indicates if the application runs in trial mode because the base application feature is not authorized.
        /// </summary>
        /// <returns>True if the base application feature is not authorized; otherwise, this method will return false.</returns>
        public bool IsTrialMode()
        {
            // The feature name must match exactly, case-sensitively, the key stored in the license
            // file.
            return !License.Features.ContainsKey("Base Application") || !License.Features["Base Application"];
        }
    }
}
