using Common;
using Data;

namespace Core.Metrology.Devices.AveryWeightronix.E1105;

/// <summary>
/// This is the factory interface that provides the initial instantiation of the appropriate <see cref="IScaleDevice" /> implementor.
/// </summary>
public class ScaleDeviceFactory : IScaleDeviceFactory
{
	/// <summary>
	/// Each call returns a new device bound to the given scale.
	/// </summary>
	public IScaleDevice Create(IDateTime dateTime, Scale scale)
	{
		return new ScaleDevice(dateTime, scale);
	}
}
