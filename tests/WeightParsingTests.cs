/*
 * Runs each indicator parser through xUnit theories on sample frames of that indicator and on
 * malformed frames. Every row parses against the same Scale, and the tests check the weight,
 * units, mode and status that come out. They also check that the scale's identity is copied onto
 * the snapshot. Bad input must give an Invalid snapshot with zero weight rather than an exception.
 */
using Common;
using Core.Metrology.Data;
using Core.Metrology.Devices;
using Data;
using Devices = Core.Metrology.Devices;

namespace Tests;

/// <summary>
/// Each driver family's parser on a frame its indicator sends, and on malformed frames.
/// </summary>
public class WeightParsingTests
{
    private static readonly IDateTime Clock = new DateTimeAdapter();
    /// <summary>
    /// The indicator id, scale id and name differ from one another, so the tuple check in the first
    /// test catches ids that are swapped or dropped.
    /// </summary>
    private static readonly Scale Scale = new() { Id = 7, IndicatorId = 3, Name = "Hopper", Channel = 1 };

    /// <summary>
    /// Each row holds a parser, a raw frame, the expected weight as text, units, mode and status.
    /// The two T8530 rows share digits but differ in the second character, and they expect 125 and
    /// 12500.
    /// </summary>
    public static TheoryData<IWeightDataParser, string, string, WeightUnit, SnapshotMode, SnapshotStatus> Frames => new()
    {
        { new Devices.Rlws.Base.Parser(Clock), "\x02    12.5LG \r\n", "12.5", WeightUnit.Pound, SnapshotMode.Gross, SnapshotStatus.Valid },
        { new Devices.Virtui2.Parser(Clock), "\x02    12.5LNM\r\n", "12.5", WeightUnit.Pound, SnapshotMode.Net, SnapshotStatus.Motion },
        { new Devices.Cardinal.C738.Parser(Clock), " 0012.5 lb N mo\r", "12.5", WeightUnit.Pound, SnapshotMode.Net, SnapshotStatus.Motion },
        { new Devices.AveryWeightronix.E1105.Parser(Clock), "\x02   12.5GSlb  \x03\r", "12.5", WeightUnit.Pound, SnapshotMode.Gross, SnapshotStatus.Valid },
        { new Devices.AveryWeightronix.E1105.Parser(Clock), "\x02   12.5GSt   \x03\r", "12.5", WeightUnit.MetricTon, SnapshotMode.Gross, SnapshotStatus.Valid },
        { new Devices.AveryWeightronix.WI127.Parser(Clock), "\x02  -12.5N0kg\x03\r", "-12.5", WeightUnit.Kilogram, SnapshotMode.Net, SnapshotStatus.Valid },
        { new Devices.AveryWeightronix.WI127.Parser(Clock), "\x02  -12.5N0t \x03\r", "-12.5", WeightUnit.MetricTon, SnapshotMode.Net, SnapshotStatus.Valid },
        { new Devices.Toledo.T8530.Parser(Clock), "\x02#  001250000000\r", "125", WeightUnit.Pound, SnapshotMode.Gross, SnapshotStatus.Valid },
        { new Devices.Toledo.T8530.Parser(Clock), "\x02!  001250000000\r", "12500", WeightUnit.Pound, SnapshotMode.Gross, SnapshotStatus.Valid },
        { new Devices.Dini.SCT2200.Parser(Clock), "ST,GS, 4000.00,lb\r\n", "4000.00", WeightUnit.Pound, SnapshotMode.Net, SnapshotStatus.Valid },
    };

    /// <summary>
    /// The frames have a letter among the digits, a doubled sign or point, a stray minus, or, for
    /// the SCT2200, a weight with no decimal part.
    /// </summary>
    public static TheoryData<IWeightDataParser, string> MalformedFrames => new()
    {
        { new Devices.Rlws.Base.Parser(Clock), "\x02    1x.5LG \r\n" },
        { new Devices.Virtui2.Parser(Clock), "\x02   --1.5LNM\r\n" },
        { new Devices.Cardinal.C738.Parser(Clock), " 00a2.5 lb N mo\r" },
        { new Devices.AveryWeightronix.E1105.Parser(Clock), "\x02   1..5GSlb  \x03\r" },
        { new Devices.Toledo.T8530.Parser(Clock), "\x02#  00x250000000\r" },
        { new Devices.Dini.SCT2200.Parser(Clock), "ST,GS, 40-0.0-,lb\r\n" },
        { new Devices.Dini.SCT2200.Parser(Clock), "ST,GS,4000,lb\r\n" },
    };

    [Theory]
    [MemberData(nameof(Frames))]
    public void FrameParsesToItsWeightUnitsModeAndStatus(IWeightDataParser parser, string frame, string weight, WeightUnit units, SnapshotMode mode, SnapshotStatus status)
    {
        var snapshot = parser.Parse(frame, Scale);

        // Decimal equality ignores trailing zeros, so "4000.00" matches a parsed 4000 as well.
        Assert.Equal(decimal.Parse(weight), snapshot.Weight.Value);
        Assert.Equal(units, snapshot.Weight.Units);
        Assert.Equal(mode, snapshot.Mode);
        Assert.Equal(status, snapshot.Status);
        Assert.Equal((3, 7, "Hopper"), (snapshot.IndicatorId, snapshot.ScaleId, snapshot.ScaleName));
    }

    [Theory]
    [MemberData(nameof(MalformedFrames))]
    public void MalformedFrameGivesAnInvalidSnapshot(IWeightDataParser parser, string frame)
    {
        var snapshot = parser.Parse(frame, Scale);

        // A malformed frame must come back as an Invalid snapshot, not throw, and Snapshot.IsValid
        // must agree with that status.
        Assert.Equal(SnapshotStatus.Invalid, snapshot.Status);
        Assert.Equal(0, snapshot.Weight.Value);
        Assert.False(Snapshot.IsValid(snapshot));
    }
}
