namespace Data;

/// <summary>
/// Units of measure a scale can be kept in.
/// </summary>
public enum Units
{
    Pounds,
    Kilogram,
    ShortTon,
    MetricTon
}
