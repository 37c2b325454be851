/*
 * Exposes an Indicator's IP address and TCP port as IConnectionSettings. Each property reads the
 * wrapped entity on every access, so later changes to the entity show through.
 */
using Ardalis.GuardClauses;
using Common;
using Data;

namespace Core.Data
{
    public class IndicatorSettingsAdapter : IConnectionSettings
    {
        private readonly Indicator m_indicator;

        public IndicatorSettingsAdapter(Indicator indicator)
        {
            Guard.Against.Null(indicator, nameof(indicator));

            m_indicator = indicator;
        }

        public string IpAddress => m_indicator.IpAddress;

        public int TcpPort => m_indicator.TcpPort;
    }
}
