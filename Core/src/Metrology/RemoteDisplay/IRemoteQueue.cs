/*
 * Declares a queue of snapshots for remote displays, with light setting per indicator and scale,
 * clearing, asynchronous restart and disposal.
 */
using System.Threading;
using System.Threading.Tasks;
using Core.Metrology.Data;

namespace Core.Metrology.RemoteDisplay;

public interface IRemoteQueue
{
    void Add(Snapshot snapshot);
    void Clear();
    void Dispose();
    Task RestartAsync(CancellationToken cancellationToken = default);
    void SetLights(int indicatorId, int scaleId, LightState lightState);
}
