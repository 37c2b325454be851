using Common;
using Data;

namespace Core.Metrology.Devices.AveryWeightronix.WI127;

/// <summary>
/// This is the factory interface that provides the initial instantiation of the appropriate <see cref="IScaleDevice" /> implementor.
/// </summary>
public class ScaleDeviceFactory : IScaleDeviceFactory
{
	/// <summary>
	/// Each call returns a new device for the given scale; no instance is reused.
	/// </summary>
	public IScaleDevice Create(IDateTime dateTime, Scale scale)
	{
		return new ScaleDevice(dateTime, scale);
	}
}
