using Common;
using Data;

namespace Core.Metrology.Devices.Cardinal.C738;

/// <summary>
/// This is the factory interface that provides the initial instantiation of the appropriate <see cref="IScaleDevice" /> implementor.
/// </summary>
public class ScaleDeviceFactory : IScaleDeviceFactory
{
	/// <summary>
	/// Every call builds a new device bound to the given scale. Nothing is cached or shared between
	/// scales.
	/// </summary>
	public IScaleDevice Create(IDateTime dateTime, Scale scale)
	{
		return new ScaleDevice(dateTime, scale);
	}
}
