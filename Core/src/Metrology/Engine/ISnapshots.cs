/*
 * Declares the snapshot collection lifecycle: start, stop, a restart that returns a bool, and
 * zeroing a scale by indicator and scale ids.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Core.Metrology.Engine;

public interface ISnapshots
{
    Task<bool> RestartAsync(CancellationToken token = default);
    Task StartAsync(CancellationToken token = default);
    Task StopAsync();
    void ZeroScale(int indicatorId, int scaleId);
}
