/*
 * Declares a device for one Indicator that is opened and closed, raises DeviceFailure events, and
 * asynchronously requests weight or zeroes a scale by its id.
 */
using Data;
using System;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Metrology.Devices;

public interface IIndicatorDevice
{
    Indicator Indicator { get; }

    void Close();
    event EventHandler<IndicatorDeviceFailureEventArgs>? DeviceFailure;
    void Open();
    bool IsOpen { get; }
    Task RequestWeightAsync(CancellationToken cancellationToken = default);
    Task ZeroScaleAsync(int scaleId, CancellationToken cancellationToken = default);
}
