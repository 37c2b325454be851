using System.Collections.Generic;

namespace Core.Licensing
{
    /// <summary>
    ///     Returns license details from a node locked license file.
    /// </summary>
    public class LicenseData
    {
        /// <summary>
        ///     Returns the licensed features and whether each is enabled.
        /// </summary>
        public Dictionary<string, bool> Features { get; } = new();

        /// <summary>
        ///     Returns the device id license details.
        /// </summary>
        public string? DeviceId { get; set; }

        /// <summary>
        ///     Returns the issue date license details.
        /// </summary>
        public string? IssueDate { get; set; }

        /// <summary>
        ///     Returns the licensee license details.
        /// </summary>
        public string? Licensee { get; set; }

        /// <summary>
        ///     Returns the sales order license details.
        /// </summary>
        public string? SalesOrder { get; set; }
    }
}
