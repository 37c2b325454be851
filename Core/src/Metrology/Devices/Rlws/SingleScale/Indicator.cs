/*
 * Wires an indicator onto the shared IndicatorDevice base and registers one scale device for each
 * configured scale, built by the injected factory using the same clock.
 */
using Core.Connections.Communications;
using Core.Metrology.Data;
using MediatR;
using Common;
using Data;

namespace Core.Metrology.Devices.Rlws.SingleScale;

public class Indicator : IndicatorDevice
{
    public Indicator(IPublisher publisher, IIndicatorCommunications communications, IWeightDataParser parser, IDateTime dateTime,
        IScaleDeviceFactory scaleFactory, global::Data.Indicator indicator, IFailureDetector failureDetector)
        : base(publisher, dateTime, communications, parser, indicator, failureDetector)
    {
        AddScales(indicator.Scales
            .Select(s => scaleFactory.Create(dateTime, s)));
    }
}
