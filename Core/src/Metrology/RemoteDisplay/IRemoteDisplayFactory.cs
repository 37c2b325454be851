/*
 * Declares an asynchronous factory that creates the remote display for one pair of indicator and
 * scale ids.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Core.Metrology.RemoteDisplay
{
    public interface IRemoteDisplayFactory
    {
        Task<IRemoteDisplay> CreateAsync(int indicatorId, int scaleId, CancellationToken cancellationToken = default);
    }
}
