using System.Diagnostics.CodeAnalysis;
using Core.Metrology.Data;
using MediatR;

namespace Core.Metrology.Engine.Messages;

/// <summary>
/// An event notification for a new snapshot.
/// </summary>
[ExcludeFromCodeCoverage]
public class SnapshotNotification : INotification
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SnapshotNotification"/> class.
    /// </summary>
    /// <param name="snapshot">An instance of the Snapshot class.</param>
    public SnapshotNotification(Snapshot snapshot)
    {
        // Stored as given without checks, and shared by every handler of this notification.
        Snapshot = snapshot;
    }

    /// <summary>
    /// Gets the created instance of the Snapshot class.
    /// </summary>
    public Snapshot Snapshot { get; }
}
