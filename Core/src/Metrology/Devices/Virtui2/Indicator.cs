/*
 * Indicator device whose constructor turns each scale of the record into a scale device through
 * the given factory. It registers them with the base, which publishes an invalid snapshot for each
 * one at once.
 */
using Core.Connections.Communications;
using Common;
using MediatR;
using Data;

namespace Core.Metrology.Devices.Virtui2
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
