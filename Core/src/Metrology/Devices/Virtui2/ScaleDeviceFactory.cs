/*
 * Creates a scale device for a scale, sharing the caller's clock, and returns a new instance on
 * each call.
 */
using Common;
using Data;

namespace Core.Metrology.Devices.Virtui2
{
    public class ScaleDeviceFactory : IScaleDeviceFactory
    {
        public IScaleDevice Create(IDateTime dateTime, Scale scale)
        {
            return new ScaleDevice(dateTime, scale);
        }
    }
}
