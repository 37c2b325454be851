using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ardalis.GuardClauses;
using Newtonsoft.Json;

namespace Core.Licensing
{
    /// <summary>
    /// Responsible for managing license information.
    /// </summary>
    public class License
    {
        /// <summary>
        /// The public key used to verify the license file.
        /// </summary>
        private const string PUBLICKEY =
            @"<RSAKeyValue><Modulus>rY0uFaDzloa4oKbmHPqkzAdOVQWgdTaCnZhzZydttnKJQWtGHF4/L0dlAT+pR/08UxnKdbElAVXF9g5BdNVSyd8hyhMISHgUkDGWhglhTQoMu5ALwuUAQNc7v005gatDdMP7Y4ue/AtlGwXIL1SPWUwR1PeyZoyx3VcrDfW3vtk=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        ///     Returns the device id license details.
        /// </summary>
        public string? DeviceId { get; private set; }

        /// <summary>
        ///     Returns the features licensed.
        /// </summary>
        public ReadOnlyDictionary<string, bool> Features { get; private set; } = new(new Dictionary<string, bool>());

        /// <summary>
        ///     Returns the issue date license details.
        /// </summary>
        public string? IssueDate { get; private set; }

        /// <summary>
        ///     Returns the licensee license details.
        /// </summary>
        public string? Licensee { get; private set; }

        /// <summary>
        ///     Returns the sales order license details.
        /// </summary>
        public string? SalesOrder { get; private set; }

        /// <summary>
        /// Responsible for loading license from a file and storing the relevant details.
        /// </summary>
        /// <param name="licenseFile">The license file object.</param>
        /// <param name="deviceId">The device id.</param>
        /// <param name="token"></param>
        public async Task LoadAsync(ILicenseFile licenseFile, string? deviceId, CancellationToken token = default)
        {
            // A missing or unreadable file leaves every property at its empty default, so no
            // feature is licensed.
            Guard.Against.Null(licenseFile, nameof(licenseFile));

            var fileContents = await licenseFile.ReadAsync(token).ConfigureAwait(false);
            // Properties are only replaced when both the signature and the device id match;
            // otherwise earlier values stay.
            var (isValid, licenseBytes) = IsValid(fileContents, deviceId);
            if (isValid)
            {
                ExtractDetails(licenseBytes);
            }
        }

        /// <summary>
        ///     Extracts details from the license file.
        /// </summary>
        /// <param name="licenseBytes">The contents of the license file.</param>
        private void ExtractDetails(byte[] licenseBytes)
        {
            // The signed payload is UTF-16 JSON, the same decoding IsForDevice uses.
            if (JsonConvert.DeserializeObject(Encoding.Unicode.GetString(licenseBytes), typeof(LicenseData)) is LicenseData nodeLockFileResult)
            {
                DeviceId = nodeLockFileResult.DeviceId;
                IssueDate = nodeLockFileResult.IssueDate;
                Licensee = nodeLockFileResult.Licensee;
                SalesOrder = nodeLockFileResult.SalesOrder;
                // The features are copied, so later changes to the deserialized object do not
                // affect this license.
                Features = new ReadOnlyDictionary<string, bool>(new Dictionary<string, bool>(nodeLockFileResult.Features));
            }
        }

        /// <summary>
        ///     Verifies the signature of the license file.
        /// </summary>
        /// <param name="contents">The contents of the license file.</param>
        /// <param name="deviceId"></param>
        /// <returns>True and the license bytes if the signature of the license file is valid and the license belongs to the device; otherwise, false.</returns>
        private (bool IsValid, byte[] licenseBytes) IsValid(string contents, string? deviceId)
        {
            // Expected layout: base64 payload, CRLF, base64 signature, CRLF. With only LF line
            // breaks the split yields one part and the file is rejected.
            var fileContents = contents.Split("\r\n", StringSplitOptions.None);
            if (fileContents.Length <= 2)
            {
                return (false, Array.Empty<byte>());
            }

            // Invalid base64 throws a FormatException here rather than returning false.
            var temp = Convert.FromBase64String(fileContents[0]);
            var signature = Convert.FromBase64String(fileContents[1]);

            var csp = new RSACryptoServiceProvider();
            csp.FromXmlString(PUBLICKEY);
            // Verifies an RSA signature over a SHA-1 hash of the decoded payload bytes.
            var result = csp.VerifyData(temp, SHA1.Create(), signature);
            return (result && IsForDevice(temp, deviceId), temp);
        }

        /// <summary>
        ///     Determines whether the license was issued for the given device id.
        /// </summary>
        /// <param name="licenseBytes">The contents of the license file.</param>
        /// <param name="deviceId">The device id.</param>
        /// <returns>True if the device id of the license matches; otherwise, false.</returns>
        private static bool IsForDevice(byte[] licenseBytes, string? deviceId)
        {
            var expected = NormalizeDeviceId(deviceId);
            // An empty device id never matches, even against a license with an empty device id.
            return expected.Length > 0 &&
                   JsonConvert.DeserializeObject(Encoding.Unicode.GetString(licenseBytes), typeof(LicenseData)) is LicenseData data &&
                   string.Equals(expected, NormalizeDeviceId(data.DeviceId), StringComparison.Ordinal);
        }

        /// <summary>
        ///     Removes grouping and casing differences from a device id.
        /// </summary>
        /// <param name="value">The device id.</param>
        /// <returns>The device id letters and digits in upper case.</returns>
        private static string NormalizeDeviceId(string? value)
        {
            // Example: "abcd 1234-efgh" becomes "ABCD1234EFGH", so grouped and raw forms compare
            // equal.
            return new string((value ?? string.Empty).Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();
        }
    }
}
