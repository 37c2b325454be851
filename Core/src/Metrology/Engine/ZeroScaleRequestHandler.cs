using System.Diagnostics.CodeAnalysis;
using Ardalis.GuardClauses;
using Core.Metrology.Engine.Messages;
using MediatR;

namespace Core.Metrology.Engine;

/// <summary>
/// An event handler for the zero scale event.
/// </summary>
[ExcludeFromCodeCoverage]
public class ZeroScaleRequestHandler : INotificationHandler<ZeroScaleNotification>
{
    private readonly ISnapshots m_snapshots;

    /// <summary>
    /// Initializes a new instance of the <see cref="ZeroScaleRequestHandler"/> class.
    /// </summary>
    /// <param name="snapshots">An instance of an ISnapshots.</param>
    public ZeroScaleRequestHandler(ISnapshots snapshots)
    {
        m_snapshots = Guard.Against.Null(snapshots, nameof(snapshots));
    }

    /// <inheritdoc />
    public Task Handle(ZeroScaleNotification notification, CancellationToken cancellationToken)
    {
        // Completes at once. The outcome of the zero request is not reported back to the sender.
        m_snapshots.ZeroScale(notification.IndicatorId, notification.ScaleId);
        return Task.CompletedTask;
    }
}
