/*
 * Reads a positional text frame into a Snapshot: character 0 is skipped, characters 1 to 8 hold
 * the weight, 9 the unit letter, 10 the mode letter and 11 the status letter. Parse returns an
 * invalid snapshot stamped with the current time unless the weight slice parses. Only then does it
 * ask the helpers for mode, status and units, each of which returns an updated copy.
 */
using System.Globalization;
using Common;
using Core.Metrology.Data;
using Data;

namespace Core.Metrology.Devices.Rlws.Base;

//STX	cccccccc	unit	moz	cr	lf	
//00000.0	lb	n(m O Z)	<cr>	<lf>	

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
        // The frame needs at least nine characters or Substring throws; for example, a slice "
        // -0012.5" loses its space and parses to -12.5.
        string fieldToParse = TrimWeightSubsection(fromDevice);
        if (decimal.TryParse(fieldToParse, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal netWeight))
        {
            // Past this point the frame must reach index 11, so it needs at least twelve
            // characters.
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
        // 'n' in any case means Static; every other character means Dynamic.
        string mode = response.Substring(10, 1);
        result = result with
        {
            Mode = (string.Compare(mode, "n", StringComparison.OrdinalIgnoreCase) == 0 ? SnapshotMode.Static : SnapshotMode.Dynamic)
        };

        return result;
    }

    private static Snapshot ExtractStatus(string response, Snapshot result)
    {
        // All four flags test the same character, so at most one is true. 'm', 'o', 'i' and 'z'
        // map to Motion, Overload, Invalid and CenterOfZero, and anything else leaves Valid.
        bool motion = string.Compare(response.Substring(11, 1), "m", StringComparison.OrdinalIgnoreCase) == 0;
        bool overload = string.Compare(response.Substring(11, 1), "o", StringComparison.OrdinalIgnoreCase) == 0;
        bool invalid = string.Compare(response.Substring(11, 1), "i", StringComparison.OrdinalIgnoreCase) == 0;
        bool centerOfZero = string.Compare(response.Substring(11, 1), "z", StringComparison.OrdinalIgnoreCase) ==
                            0;

        var status = SnapshotStatus.Valid;
        if (overload)
        {
            status = SnapshotStatus.Overload;
        }

        if (invalid)
        {
            status = SnapshotStatus.Invalid;
        }

        if (motion)
        {
            status = SnapshotStatus.Motion;
        }

        if (centerOfZero)
        {
            status = SnapshotStatus.CenterOfZero;
        }

        result = result with { Status = status };

        return result;
    }

    private static WeightUnit ExtractUnits(string response)
    {
        // A blank unit character maps to MetricTon rather than Unknown; only characters other than
        // l, k, t and a space give Unknown.
        string units = response.Substring(9, 1);
        if (string.Compare(units, "l", StringComparison.OrdinalIgnoreCase) == 0)
        {
            return WeightUnit.Pound;
        }

        if (string.Compare(units, "k", StringComparison.OrdinalIgnoreCase) == 0)
        {
            return WeightUnit.Kilogram;
        }

        if (string.Compare(units, "t", StringComparison.OrdinalIgnoreCase) == 0)
        {
            return WeightUnit.ShortTon;
        }

        if (string.Compare(units, " ", StringComparison.OrdinalIgnoreCase) == 0)
        {
            return WeightUnit.MetricTon;
        }

        return WeightUnit.Unknown;
    }

    private static string TrimWeightSubsection(string response)
    {
        return response.Substring(1, 8).Replace(" ", string.Empty);
    }
}
