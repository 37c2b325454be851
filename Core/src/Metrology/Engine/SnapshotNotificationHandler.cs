using System.Diagnostics.CodeAnalysis;
using Ardalis.GuardClauses;
using Core.Metrology.Engine.Messages;
using Core.Metrology.RemoteDisplay;
using MediatR;

namespace Core.Metrology.Engine;

/// <summary>
/// An event handler for snapshot notification events.
/// </summary>
[ExcludeFromCodeCoverage]
public class SnapshotNotificationHandler : INotificationHandler<SnapshotNotification>
{
    private readonly IRemoteQueue m_remoteQueue;
    private readonly ISnapshotQueue m_snapshotQueue;

    /// <summary>
    /// Initializes a new instance of the <see cref="SnapshotNotificationHandler"/> class.
    /// </summary>
    /// <param name="snapshotQueue">An instance of an ISnapshotQueue.</param>
    /// <param name="remoteQueue">An instance of an IRemoteQueue.</param>
    public SnapshotNotificationHandler(ISnapshotQueue snapshotQueue, IRemoteQueue remoteQueue)
    {
        m_snapshotQueue = Guard.Against.Null(snapshotQueue, nameof(snapshotQueue));
        m_remoteQueue = Guard.Against.Null(remoteQueue, nameof(remoteQueue));
    }

    /// <inheritdoc />
    public Task Handle(SnapshotNotification notification, CancellationToken cancellationToken)
    {
        // The same snapshot goes both to the queue that publishes to web clients and to the remote
        // queue.
        var snapshot = notification.Snapshot;

        m_snapshotQueue.Add(snapshot);
        m_remoteQueue.Add(snapshot);
        // Both adds are synchronous, so the handler completes without waiting for anything to be
        // sent.
        return Task.CompletedTask;
    }
}
