/*
 * Enumerates weight units with explicit numeric values, each tagged with a description and an
 * abbreviation; Unknown is zero, so an uninitialized WeightUnit reads as Unknown.
 */
using Common;

namespace Core.Metrology.Data;

public enum WeightUnit
{
    [EnumDescription("Unknown"), EnumAbbreviation("")]
    Unknown = 0,

    [EnumDescription("Pound"), EnumAbbreviation("lb")]
    Pound = 1,

    [EnumDescription("Kilogram"), EnumAbbreviation("kg")]
    Kilogram = 2,

    [EnumDescription("Short Ton"), EnumAbbreviation("tn")]
    ShortTon = 3,

    [EnumDescription("Metric Ton"), EnumAbbreviation("t")]
    MetricTon = 4,
}
