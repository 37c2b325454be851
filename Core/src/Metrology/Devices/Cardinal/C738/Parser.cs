/*
 * Reads one fixed-width text frame into a Snapshot by slicing fields at fixed character offsets:
 * weight from 0 to 6, units from 8 to 9, mode at 11 and status at 13 to 14. Parse starts from an
 * invalid snapshot stamped with the current time. It fills in mode, status and weight only when
 * the weight slice parses. Each helper reads its own slice of the raw string and returns a copy of
 * the record with one member set.
 */
using System.Globalization;
using Common;
using Core.Metrology.Data;
using Data;

namespace Core.Metrology.Devices.Cardinal.C738;

//Weight Data String
//value(16ch), mode(6ch), unit(2ch), status(2ch)\r
//0000.00     nt     lbmo\r
//0000.00     nt     kgmo\r
//0000.00     nt     tnmo\r
//0000.00     nt     t\r
//-0000.05    nt     lboc\r
//-0000.05    nt     kgoc\r
//-0000.05    nt     tnoc\r
//-0000.05    nt     t\r
//0000.00     nt     lbcz\r
//0000.00     nt     kgcz\r
//0000.00     nt     tncz\r
//0000.00     nt     t\r
public class Parser : IWeightDataParser
{
    private readonly IDateTime m_dateTime;

    public Parser(IDateTime dateTime)
    {
        m_dateTime = dateTime;
    }

    public Snapshot Parse(string fromDevice, Scale scale)
    {
        Snapshot result = Snapshot.Invalid(m_dateTime.Now, scale);
        // Frames shorter than seven characters make Substring throw here. Spaces are stripped so a
        // padded value still parses; for example, "0000.00" gives 0.
        string fieldToParse = fromDevice.Substring(0, 7).Replace(" ", "");
        if (decimal.TryParse(fieldToParse, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal netWeight))
        {
            // Once the weight parses, the frame must be at least 15 characters long, because the
            // status slice ends at index 14; shorter frames throw out of Parse.
            result = ExtractMode(fromDevice, result);
            result = ExtractStatus(fromDevice, result);

            //This eval is displayed to the users, not expected to parse
            result = result with
            {
                Weight = new Weight
                {
                    Value = netWeight,
                    Units = ExtractUnits(fromDevice),
                    FormattedWeight = fieldToParse
                }
            };
        }

        return result;
    }

    private static Snapshot ExtractMode(string response, Snapshot result)
    {
        string mode = response.Substring(11, 1).Replace(" ", "").ToLower();
        result = result with
        {
            Mode = (string.Compare(mode, "n", StringComparison.OrdinalIgnoreCase) == 0
                ? SnapshotMode.Static
                : SnapshotMode.Dynamic)
        };

        return result;
    }

    private static Snapshot ExtractStatus(string response, Snapshot result)
    {
        string status = response.Substring(13, 2).Replace(" ", "").ToLower();
        // At most one flag can be true, since all three compare the same two-character code; any
        // other code, including blanks, leaves the status Valid.
        bool motion = string.Compare(status, "mo", StringComparison.OrdinalIgnoreCase) == 0;
        bool overload = string.Compare(status, "oc", StringComparison.OrdinalIgnoreCase) == 0;
        bool centerOfZero = string.Compare(status, "cz", StringComparison.OrdinalIgnoreCase) == 0;

        var resultStatus = SnapshotStatus.Valid;
        if (overload)
        {
            resultStatus = SnapshotStatus.Overload;
        }

        if (motion)
        {
            resultStatus = SnapshotStatus.Motion;
        }

        if (centerOfZero)
        {
            resultStatus = SnapshotStatus.CenterOfZero;
        }

        result = result with { Status = resultStatus };

        return result;
    }

    private static WeightUnit ExtractUnits(string response)
    {
        // Spaces are removed before comparing, so a unit column of "t " reduces to "t" and maps to
        // MetricTon.
        string units = response.Substring(8, 2).Replace(" ", "").ToLower();
        if (string.Compare(units, "lb", StringComparison.OrdinalIgnoreCase) == 0)
        {
            return WeightUnit.Pound;
        }

        if (string.Compare(units, "kg", StringComparison.OrdinalIgnoreCase) == 0)
        {
            return WeightUnit.Kilogram;
        }

        if (string.Compare(units, "tn", StringComparison.OrdinalIgnoreCase) == 0)
        {
            return WeightUnit.ShortTon;
        }

        if (string.Compare(units, "t", StringComparison.OrdinalIgnoreCase) == 0)
        {
            return WeightUnit.MetricTon;
        }

        return WeightUnit.Unknown;
    }
}
