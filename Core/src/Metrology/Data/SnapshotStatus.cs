/*
 * Lists the states a snapshot reading can have, each tagged with an EnumDescription text; Invalid
 * is the default zero value.
 */
using Common;

namespace Core.Metrology.Data
{
    public enum SnapshotStatus
    {
        [EnumDescription("Invalid")]
        Invalid,

        [EnumDescription("Overload")]
        Overload,

        [EnumDescription("Motion")]
        Motion,

        [EnumDescription("Center of Zero")]
        CenterOfZero,

        [EnumDescription("")]
        Valid
    }
}
