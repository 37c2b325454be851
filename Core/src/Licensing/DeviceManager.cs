using System;
using System.Diagnostics.CodeAnalysis;
using Ardalis.GuardClauses;
using DeviceId;
using DeviceId.Formatters;
using Microsoft.Extensions.Logging;

namespace Core.Licensing
{
    /// <summary>
    /// Responsible for managing device identifiers.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class DeviceManager : IDeviceManager
    {
        private readonly IGroupingTextFormatter m_formatter;
        private readonly ILogger<DeviceManager> m_logger;

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="formatter"></param>
        public DeviceManager(ILogger<DeviceManager> logger, IGroupingTextFormatter formatter)
        {
            m_logger = Guard.Against.Null(logger, nameof(logger));
            m_formatter = Guard.Against.Null(formatter, nameof(formatter));
        }

        /// <summary>
        /// Gets the device id built from this machine's name and operating system version.
        /// </summary>
        /// <returns>A string containing the device id.</returns>
        public string GetDeviceId()
        {
            return new DeviceIdBuilder()
                .AddMachineName()
                .AddOsVersion()
                .UseFormatter(new StringDeviceIdFormatter(new FormattedTextEncoder(m_formatter)))
                .ToString();
        }

        /// <summary>
        /// Private class to manage encoding.
        /// </summary>
        private class FormattedTextEncoder : IDeviceIdComponentEncoder
        {
            /// <summary>
            /// Characters per space-separated group in the encoded component value.
            /// </summary>
            private const int GROUPING_SIZE = 4;
            private readonly IGroupingTextFormatter m_formatter;

            /// <summary>
            /// Class constructor.
            /// </summary>
            /// <param name="formatter"></param>
            public FormattedTextEncoder(IGroupingTextFormatter formatter)
            {
                m_formatter = formatter;
            }

            /// <summary>
            /// Implements the encode behavior.
            /// </summary>
            /// <param name="component">The component to encode.</param>
            /// <returns>The results of the encoding.</returns>
            public string Encode(IDeviceIdComponent component)
            {
                if (component is null)
                {
                    // A fixed placeholder text is returned instead of throwing when there is no
                    // component.
                    return "No Component Id";
                }

                // Upper-cased here; Format upper-cases again, which has no further effect.
                var result = component.GetValue().ToUpperInvariant();
                // An empty component value yields a placeholder text rather than an empty id.
                return string.IsNullOrEmpty(result) ? "Device Id Unavailable" : m_formatter.Format(result, GROUPING_SIZE);
            }
        }
    }
}
