/*
 * Builds the indicator device for a stored indicator record by matching its IndicatorType string
 * against a fixed set of names. Each branch first creates the connection from the record's
 * settings through the connection factory. It then builds an indicator with a parser and a scale
 * device factory from one namespace, the shared publisher and clock, and a new failure detector.
 * The first group of four names maps to one implementation and the next eight names to another,
 * while each remaining name has its own. An unmatched type yields null, so callers must check the
 * result.
 */
using Core.Connections;
using Common;
using MediatR;

namespace Core.Metrology.Devices
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class IndicatorDeviceFactory : IIndicatorDeviceFactory
    {
        private readonly IConnectionFactory m_connectionFactory;
        private readonly IDateTime m_dateTime;
        /// <summary>
        /// Limit passed to each new FailureDetector. With a value of 3, a device raises
        /// DeviceFailure on its fourth failure without an intervening success, and on each one
        /// after that.
        /// </summary>
        private readonly int m_indicatorDeviceMaxErrors;
        private readonly IPublisher m_publisher;

        public IndicatorDeviceFactory(IConnectionFactory connectionFactory, IPublisher publisher, IDateTime dateTime,
            int indicatorDeviceMaxErrors)
        {
            m_indicatorDeviceMaxErrors = indicatorDeviceMaxErrors;
            m_dateTime = dateTime;
            m_publisher = publisher;
            m_connectionFactory = connectionFactory;
        }

        public IIndicatorDevice? Create(global::Data.Indicator indicator)
        {
            // Matching is exact and case-sensitive, so a type string that differs only in case or
            // spacing falls through to null.
            switch (indicator.IndicatorType)
            {
                case "1280 Enterprise":
                case "920i":
                case "820i":
                case "720i":
                {
                    var communications = m_connectionFactory.Create(new Core.Data.IndicatorSettingsAdapter(indicator));
                    // Each device gets its own new FailureDetector, so failure counts are never
                    // shared between indicators.
                    return new Rlws.MultiScale.Indicator(m_publisher,
                        communications,
                        new Rlws.Base.Parser(m_dateTime),
                        m_dateTime,
                        new Rlws.MultiScale.ScaleDeviceFactory(),
                        indicator, new FailureDetector(m_indicatorDeviceMaxErrors));
                }
                // These eight names share the parser type of the previous group and differ only in
                // the indicator and scale device factory classes passed.
                case "880 Performance":
                case "IQ+710":
                case "IQ+355":
                case "682 Synergy":
                case "680 Synergy":
                case "520":
                case "480 Legend":
                case "420 Plus":
                {
                    var communications = m_connectionFactory.Create(new Core.Data.IndicatorSettingsAdapter(indicator));
                    return new Rlws.SingleScale.Indicator(m_publisher,
                        communications,
                        new Rlws.Base.Parser(m_dateTime),
                        m_dateTime,
                        new Rlws.SingleScale.ScaleDeviceFactory(),
                        indicator, new FailureDetector(m_indicatorDeviceMaxErrors));
                }
                // From here on, each name has its own indicator, parser and scale device factory,
                // all taken from a single namespace.
                case "Virtui2":
                {
                    var communications = m_connectionFactory.Create(new Core.Data.IndicatorSettingsAdapter(indicator));
                    return new Virtui2.Indicator(m_publisher,
                        communications,
                        new Virtui2.Parser(m_dateTime),
                        m_dateTime,
                        new Virtui2.ScaleDeviceFactory(),
                        indicator, new FailureDetector(m_indicatorDeviceMaxErrors));
                }
                case "Cardinal 738":
                {
                    var communications = m_connectionFactory.Create(new Core.Data.IndicatorSettingsAdapter(indicator));
                    return new Cardinal.C738.Indicator(m_publisher,
                        communications,
                        new Cardinal.C738.Parser(m_dateTime),
                        m_dateTime,
                        new Cardinal.C738.ScaleDeviceFactory(),
                        indicator, new FailureDetector(m_indicatorDeviceMaxErrors));
                }
                case "Avery Weigh-Tronix E1105":
                {
                    var communications = m_connectionFactory.Create(new Core.Data.IndicatorSettingsAdapter(indicator));
                    return new AveryWeightronix.E1105.Indicator(m_publisher,
                        communications,
                        new AveryWeightronix.E1105.Parser(m_dateTime),
                        m_dateTime,
                        new AveryWeightronix.E1105.ScaleDeviceFactory(),
                        indicator, new FailureDetector(m_indicatorDeviceMaxErrors));
                }
                case "Avery Weigh-Tronix WI127":
                {
                    var communications = m_connectionFactory.Create(new Core.Data.IndicatorSettingsAdapter(indicator));
                    return new AveryWeightronix.WI127.Indicator(m_publisher,
                        communications,
                        new AveryWeightronix.WI127.Parser(m_dateTime),
                        m_dateTime,
                        new AveryWeightronix.WI127.ScaleDeviceFactory(),
                        indicator, new FailureDetector(m_indicatorDeviceMaxErrors));
                }
                case "Toledo 8530":
                {
                    var communications = m_connectionFactory.Create(new Core.Data.IndicatorSettingsAdapter(indicator));
                    return new Toledo.T8530.Indicator(m_publisher,
                        communications,
                        new Toledo.T8530.Parser(m_dateTime),
                        m_dateTime,
                        new Toledo.T8530.ScaleDeviceFactory(),
                        indicator, new FailureDetector(m_indicatorDeviceMaxErrors));
                }
                case "SCT-2200":
                {
                    var communications = m_connectionFactory.Create(new Core.Data.IndicatorSettingsAdapter(indicator));
                    return new Dini.SCT2200.Indicator(m_publisher,
                        communications,
                        new Dini.SCT2200.Parser(m_dateTime),
                        m_dateTime,
                        new Dini.SCT2200.ScaleDeviceFactory(),
                        indicator, new FailureDetector(m_indicatorDeviceMaxErrors));
                }
            }

            // Reached for any type not listed, including a null IndicatorType, since a null string
            // matches no case.
            return null;
        }
    }
}
