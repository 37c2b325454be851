/*
 * Declares a named scale device bound to one Scale and scale id; over an indicator communications
 * connection it either requests a weight Snapshot, decoded by the supplied parser within a
 * timeout, or zeroes the scale, and each operation comes in synchronous and asynchronous forms.
 */
using System;
using Core.Connections.Communications;
using Core.Metrology.Data;
using Data;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Metrology.Devices;

public interface IScaleDevice
{
    string Name { get; }
    Scale Scale { get; }
    int ScaleId { get; }

    Snapshot Request(IIndicatorCommunications connection, IWeightDataParser parser, TimeSpan timeout);

    Task<Snapshot> RequestAsync(IIndicatorCommunications connection, IWeightDataParser parser, TimeSpan timeout,
        CancellationToken cancellationToken = default);

    void Zero(IIndicatorCommunications connection);
    Task ZeroAsync(IIndicatorCommunications connection, CancellationToken cancellationToken = default);
}
