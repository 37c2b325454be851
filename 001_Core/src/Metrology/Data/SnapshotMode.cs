namespace Core.Metrology.Data;

/// <summary>
/// Selects whether a reading reports gross weight or net weight.
/// </summary>
public enum SnapshotMode
{
    Gross,
    Net
}
