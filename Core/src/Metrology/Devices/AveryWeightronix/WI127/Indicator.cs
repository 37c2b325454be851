/*
 * Builds the WI-127 indicator on the shared IndicatorDevice base. Its constructor hands the
 * publisher, clock, communications, parser, configuration and failure detector to the base.
 */
using Common;
using MediatR;

namespace Core.Metrology.Devices.AveryWeightronix.WI127;

/// <summary>
/// This is the Avery Weightronix WI-127.
/// </summary>
public class Indicator : IndicatorDevice
{
	public Indicator(
		IPublisher publisher,
		Connections.Communications.IIndicatorCommunications communications,
		IWeightDataParser parser,
		IDateTime dateTime,
		IScaleDeviceFactory scaleFactory,
		global::Data.Indicator indicator,
		IFailureDetector failureDetector)
	: base(publisher, dateTime, communications, parser, indicator, failureDetector)
	{
		// Each configured scale goes through the factory, and AddScales receives the resulting
		// scale devices.
		AddScales(indicator.Scales.Select(s => scaleFactory.Create(dateTime, s)));
	}
}
