/*
 * Creates one ScaleDevice of this namespace per scale record, passing the clock and scale through
 * unchanged.
 */
using Common;
using Data;
using Core.Connections.Communications;

namespace Core.Metrology.Devices.Rlws.MultiScale;

public class ScaleDeviceFactory : IScaleDeviceFactory
{
    public IScaleDevice Create(IDateTime dateTime, Scale scale)
    {
        return new ScaleDevice(dateTime, scale);
    }
}
