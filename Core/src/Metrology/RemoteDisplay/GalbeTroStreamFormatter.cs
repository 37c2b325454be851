using System.Globalization;
using System.Text;
using Ardalis.GuardClauses;
using Core.Metrology.Data;

namespace Core.Metrology.RemoteDisplay;

/// <summary>
///     Formats weight snapshot data for GalbeTro remote displays.
/// </summary>
public sealed class GalbeTroStreamFormatter : IStreamFormatter
{
    /// <summary>
    ///     Formats the specified snapshot into a remote display string.
    ///     Based on GalbeTro remote displays communications specification PN: 42802
    ///     Start of Text (STX) is ASCII code 02 and precedes each line.
    ///     The line holds the polarity and weight, the units, the gross/net mode and the weight status.
    ///     Carriage Return is ASCII code 13 and is sent at the end of each line
    ///     Line Feed is ASCII code 10 and is sent at the end of each line.
    /// </summary>
    public string Format(Snapshot snapshot)
    {
        Guard.Against.Null(snapshot, nameof(snapshot));

        var builder = new StringBuilder();
        // Every line starts with STX, built here as a one-character ASCII string.
        builder.Append(Encoding.ASCII.GetString(new byte[] { 0x02 }, 0, 1));

        // Fields must stay in this order, because the display reads each field at a fixed position
        // in the line.
        AddPolarityAndWeightFields(snapshot, builder);
        AddUnitField(snapshot, builder);
        AddModeField(snapshot, builder);
        AddStatusField(snapshot, builder);

        // Each line ends with CR then LF, in that order.
        builder.Append('\r');
        builder.Append('\n');

        return builder.ToString();
    }

    private static void AddModeField(Snapshot snapshot, StringBuilder builder)
    {
        // Any mode other than Gross is sent as net.
        builder.Append(snapshot.Mode == SnapshotMode.Gross
            ? 'G'
            : 'N');
    }

    private static void AddPolarityAndWeightFields(Snapshot snapshot, StringBuilder builder)
    {
        // On overload, eight carets take the place of the sign and the seven weight characters,
        // and no digits are sent.
        if (snapshot.Status == SnapshotStatus.Overload)
        {
            builder.Append("^^^^^^^^");
            return;
        }

        builder.Append(snapshot.Weight.Value < 0
            ? '-'
            : ' ');

        // The sign is already written, so only the magnitude is formatted. Invariant culture keeps
        // '.' as the decimal separator.
        var weightAsText = Math.Abs(snapshot.Weight.Value)
            .ToString(CultureInfo.InvariantCulture);

        // Text of up to seven characters is right-aligned in seven; for example, 1234.5 becomes "
        // 1234.5". Anything longer is shown as OVERFL, right-aligned in the same seven.
        if (weightAsText.Length < 8)
        {
            builder.Append(weightAsText.PadLeft(7, ' '));
            return;
        }

        builder.Append(" OVERFL");
    }

    private static void AddStatusField(Snapshot snapshot, StringBuilder builder)
    {
        switch (snapshot.Status)
        {
            case SnapshotStatus.Invalid:
                builder.Append('I');
                break;
            case SnapshotStatus.Overload:
                builder.Append('O');
                break;
            case SnapshotStatus.Motion:
                builder.Append('M');
                break;
            case SnapshotStatus.CenterOfZero:
                builder.Append('Z');
                break;
            case SnapshotStatus.Valid:
            // Valid, and any status not listed above, sends a blank status character.
            default:
                builder.Append(' ');
                break;
        }
    }

    private static void AddUnitField(Snapshot snapshot, StringBuilder builder)
    {
        builder.Append(snapshot.Weight
            .StreamUnits());
    }
}
