/*
 * Indicator device that adds one scale device for each scale in the indicator record, built by the
 * passed factory with the shared clock. All connection, queuing and failure handling come from the
 * IndicatorDevice base.
 */
using Core.Connections.Communications;
using Common;
using MediatR;
using Data;

namespace Core.Metrology.Devices.Toledo.T8530
{
    public class Indicator : IndicatorDevice
    {
        public Indicator(IPublisher publisher, IIndicatorCommunications communications,
                         IWeightDataParser parser, IDateTime dateTime,
                         IScaleDeviceFactory scaleFactory, global::Data.Indicator indicator, IFailureDetector failureDetector)
            : base(publisher, dateTime, communications, parser, indicator, failureDetector)
        {
            AddScales(indicator.Scales.Select(s => scaleFactory.Create(dateTime, s)));
        }
    }
}
