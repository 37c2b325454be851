/*
 * Declares a factory that builds an indicator device for a given Indicator.
 */
using Data;

namespace Core.Metrology.Devices;

public interface IIndicatorDeviceFactory
{
    IIndicatorDevice Create(Indicator indicator);
}
