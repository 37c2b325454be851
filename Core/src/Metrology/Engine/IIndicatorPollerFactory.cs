/*
 * Declares a factory that pairs an indicator device with its Indicator to make a poller.
 */
using Core.Metrology.Devices;
using Data;

namespace Core.Metrology.Engine;

public interface IIndicatorPollerFactory
{
    IIndicatorPoller Create(IIndicatorDevice device, Indicator indicator);
}
