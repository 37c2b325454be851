/*
 * Declares a poller bound to one indicator device that is started with a period and stopped
 * asynchronously.
 */
using Core.Metrology.Devices;
using Data;
using System;
using System.Threading.Tasks;

namespace Core.Metrology.Engine;

public interface IIndicatorPoller
{
    IIndicatorDevice Device { get; }
    Indicator Indicator { get; }
    void Start(TimeSpan period);
    Task StopAsync();
}
