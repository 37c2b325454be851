using System.Globalization;
using Common;
using Core.Metrology.Data;
using Data;

namespace Core.Metrology.Devices.Toledo.T8530;

//MT Weight  
//(0x02)aa[sp]nnnnnn[sp][sp]mmmmmm
//Notes: 
//	Weight is six digits with an assumed decimal point based on the span/cap selection of the scale device. 
//  Sign, if negative is sent as the two character "-" where data is right justified within the field.

public class Parser : IWeightDataParser
{
    private readonly IDateTime m_dateTime;

    public Parser(IDateTime dateTime)
    {
        m_dateTime = dateTime;
    }

    public Snapshot Parse(string data, Scale scale)
    {
        // Starts as an invalid snapshot, so any early return before the weight is set reports an
        // invalid reading stamped with the current time.
        Snapshot result = Snapshot.Invalid(m_dateTime.Now, scale);

        // The frame is located by its STX byte, so leading noise before the frame is skipped.
        int offSet = data.IndexOf('\x02');

        // The two bytes after STX are bit-packed status: A carries the decimal position in its low
        // three bits, B carries mode, sign, overload, motion and unit flags.
        byte statusA = (byte)data[offSet + 1];
        byte statusB = (byte)data[offSet + 2];

        // The six-digit weight field starts four characters after STX, past both status bytes and
        // a space; embedded spaces from right justification are removed before parsing.
        string fieldToParse = data.Substring(offSet + 4, 6).Replace(" ", "");
        if (!double.TryParse(fieldToParse, NumberStyles.Float, CultureInfo.InvariantCulture, out double netWeight))
        {
            return result;
        }

        // Applies the implied decimal point, e.g. field "012345" with statusA low bits 5 gives
        // 12345 × 0.001 = 12.345.
        double multiplier = GetMultiplier(statusA);

        netWeight *= multiplier;

        result = ExtractMode(statusB, result);

        // The sign comes from statusB bit 0x02, not from the digits, so it is applied after
        // scaling.
        if ((statusB & 0x02) == 0x02)
        {
            netWeight *= -1;
        }

        // Status is taken from statusB only; overload is checked after motion, so overload wins
        // when both bits are set.
        result = ExtractStatus(statusB, result);

        // A zero weight is shown as a fixed string for the two lowest decimal settings instead of
        // "0".
        if (netWeight == 0)
        {
            if ((statusA & 0x07) == 0x00)
            {
                fieldToParse = "000";
            }
            else if ((statusA & 0x07) == 0x01)
            {
                fieldToParse = "00";
            }
            else
            {
                fieldToParse = netWeight.ToString(CultureInfo.CurrentCulture);
            }
        }
        else
        {
            fieldToParse = netWeight.ToString(CultureInfo.CurrentCulture);
        }
                
        //This eval is displayed to the users, not expected to parse
        result =  result with {
            Weight = new Weight
            {
                Value = (decimal)netWeight,
                Units = ExtractUnits(statusB),
                FormattedWeight = fieldToParse
            }
        };

        return result;
    }

    /// <summary>
    /// Bit 0x01 of statusB selects net (static); otherwise the reading is treated as gross
    /// (dynamic).
    /// </summary>
    private static Snapshot ExtractMode(byte statusB, Snapshot result)
    {
        string mode = "g";
        if ((statusB & 0x01) == 0x01)
        {
            mode = "n";
        }

        result = result with {
            Mode = string.Compare(mode, "n", StringComparison.OrdinalIgnoreCase) == 0 ? SnapshotMode.Static : SnapshotMode.Dynamic
        };

        return result;
    }

    private static Snapshot ExtractStatus(byte statusB, Snapshot result)
    {
        var status = SnapshotStatus.Valid;
        if ((statusB & 0x08) == 0x08)
        {
            status = SnapshotStatus.Motion;
        }

        if ((statusB & 0x04) == 0x04)
        {
            status = SnapshotStatus.Overload;
        }

        result = result with { Status = status };

        return result;
    }

    /// <summary>
    /// Bit 0x10 of statusB picks kilograms when set and pounds when clear.
    /// </summary>
    private WeightUnit ExtractUnits(byte statusB)
    {
        return (statusB & 0x10) switch
        {
            0x00 => WeightUnit.Pound,
            0x10 => WeightUnit.Kilogram,
            _ => WeightUnit.Unknown,
        };
    }

    /// <summary>
    /// Only the low three bits count, so the range is 0 to 7; settings 0 and 1 add the two or one
    /// trailing zeros the field leaves out, and setting 2 leaves the value unscaled.
    /// </summary>
    private static double GetMultiplier(byte statusA)
    {
        return (statusA & 0x07) switch
        {
            0 => 100,
            1 => 10,
            2 => 1,
            3 => .1,
            4 => .01,
            5 => .001,
            6 => .0001,
            7 => .00001,
            _ => 1,
        };
    }
}
