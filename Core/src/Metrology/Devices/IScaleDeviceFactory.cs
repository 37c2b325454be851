/*
 * Declares a factory building a scale device from a Scale and an IDateTime.
 */
using Common;
using Data;

namespace Core.Metrology.Devices;

public interface IScaleDeviceFactory
{
    IScaleDevice Create(IDateTime dateTime, Scale scale);
}
