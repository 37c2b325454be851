/*
 * Creates one ScaleDevice of this namespace per scale, passing the clock and scale record through.
 */
using Common;
using Core.Connections.Communications;

namespace Core.Metrology.Devices.Toledo.T8530;

public class ScaleDeviceFactory : IScaleDeviceFactory
{
    public IScaleDevice Create(IDateTime dateTime, global::Data.Scale scale)
    {
        return new ScaleDevice(dateTime, scale);
    }
}
