/*
 * Wires an indicator onto the shared IndicatorDevice base and registers a scale device for every
 * configured scale, built by the injected factory with the same clock.
 */
using Core.Connections.Communications;
using MediatR;
using Core;
using Common;
using Data;

namespace Core.Metrology.Devices.Rlws.MultiScale;

public class Indicator : IndicatorDevice
{
    public Indicator(IPublisher publisher, IIndicatorCommunications communications, IWeightDataParser parser, IDateTime dateTime,
            IScaleDeviceFactory scaleFactory, global::Data.Indicator indicator, IFailureDetector failureDetector)
        : base( publisher, dateTime, communications, parser, indicator, failureDetector)
    {
        AddScales(indicator.Scales.Select(s => scaleFactory.Create(dateTime, s)));
    }
}
