namespace Core.Metrology.Data;

/// <summary>
/// Selects whether a reading reports gross weight or net weight.
/// </summary>
public enum SnapshotMode
{
    Gross,
    Net,

    /// <summary>
    /// The parsers' name for a net reading.
    /// </summary>
    Static = Net,

    /// <summary>
    /// The parsers' name for a gross reading.
    /// </summary>
    Dynamic = Gross
}
