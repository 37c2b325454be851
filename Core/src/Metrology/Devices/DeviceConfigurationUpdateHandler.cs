/*
 * Handles a DeviceConfigurationUpdate request by restarting the remote queue and then the
 * snapshots service, in that order. The boolean reply comes only from the snapshots restart, and
 * an exception from either restart reaches the caller uncaught.
 */
using Core.Metrology.Engine;
using Core.Metrology.Engine.Messages;
using Core.Metrology.RemoteDisplay;
using MediatR;

namespace Core.Metrology.Devices
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class DeviceConfigurationUpdateHandler : IRequestHandler<DeviceConfigurationUpdate, bool>
    {
        private readonly IRemoteQueue m_remoteQueue;
        private readonly ISnapshots m_snapshots;
        public DeviceConfigurationUpdateHandler(ISnapshots snapshots, IRemoteQueue remoteQueue)
        {
            m_snapshots = snapshots;
            m_remoteQueue = remoteQueue;
        }
        public async Task<bool> Handle(DeviceConfigurationUpdate request, CancellationToken cancellationToken)
        {
            await m_remoteQueue.RestartAsync(cancellationToken);
            return await m_snapshots.RestartAsync(cancellationToken);
        }
    }
}
