/*
 * Checks that GalbeTroStreamFormatter turns a Snapshot into one fixed-width frame. The frame is
 * STX, a sign column, the weight right-aligned in seven columns, then one character each for unit,
 * mode and status, then \r\n.
 */
using Core.Metrology.Data;
using Core.Metrology.RemoteDisplay;
using Data;

namespace Tests;

public class GalbeTroStreamFormatterTests
{
    [Theory]
    [InlineData("12.5", WeightUnit.Pound, SnapshotMode.Gross, SnapshotStatus.Valid, "\x02    12.5LG \r\n")]
    [InlineData("-12.5", WeightUnit.Kilogram, SnapshotMode.Net, SnapshotStatus.Motion, "\x02-   12.5KNM\r\n")]
    [InlineData("1234567", WeightUnit.ShortTon, SnapshotMode.Gross, SnapshotStatus.CenterOfZero, "\x02 1234567TGZ\r\n")]
    [InlineData("12345678", WeightUnit.Pound, SnapshotMode.Gross, SnapshotStatus.Valid, "\x02  OVERFLLG \r\n")]
    [InlineData("12.5", WeightUnit.Pound, SnapshotMode.Net, SnapshotStatus.Overload, "\x02^^^^^^^^LNO\r\n")]
    [InlineData("0", WeightUnit.Unknown, SnapshotMode.Gross, SnapshotStatus.Invalid, "\x02       0 GI\r\n")]
    public void FormatsSignWeightUnitsModeAndStatus(string weight, WeightUnit units, SnapshotMode mode, SnapshotStatus status, string expected)
    {
        var scale = new Scale { Id = 1, IndicatorId = 1, Name = "Hopper" };
        var snapshot = new Snapshot(DateTime.Now, scale, mode, status, new Weight { Value = decimal.Parse(weight), Units = units });

        Assert.Equal(expected, new GalbeTroStreamFormatter().Format(snapshot));
    }
}
