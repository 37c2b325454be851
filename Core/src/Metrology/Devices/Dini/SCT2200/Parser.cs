using System.Globalization;
using System.Text.RegularExpressions;
using Common;
using Core.Metrology.Data;
using Data;

namespace Core.Metrology.Devices.Dini.SCT2200;

//Streaming Format 
//ADR, STAT, MODE, WEIGHT,Unit
//01,ST,GS,  4000.00,LB
public class Parser : IWeightDataParser
{
    /// <summary>
    /// Up to two digits or spaces and the comma after them; zero characters are allowed, so a
    /// frame with no address still matches.
    /// </summary>
    const string ADDRESS_REGEX = @"([ \d]{0,2})\,?";     // address (always 2 characters long) and its comma.
    const string STATUS_REGEX = @"(\w{2})\,";             // status string (2 letters followed by a comma). 
    const string WEIGH_MODE_REGEX = @"(\w{2})\,";         // weigh mode string (2 letters followed by a comma).
    /// <summary>
    /// Exactly eight characters of digits, spaces, point or minus, e.g. "  4000.00".
    /// </summary>
    const string LIVE_WEIGHT_REGEX = @"([ \.\-\d]{8})\,"; // live weight (unscaled binary), signed 32bit.
    /// <summary>
    /// Trailing characters after the unit are allowed so a CR or LF does not break the match.
    /// </summary>
    const string UNITS_REGEX = @"(lb|kg).*";              //to support newlines

    /// <summary>
    /// Anchored at the start, so leading noise before the address makes the whole frame fail.
    /// </summary>
    const string STREAM_REGEX = ("^" + ADDRESS_REGEX + STATUS_REGEX + WEIGH_MODE_REGEX + LIVE_WEIGHT_REGEX + UNITS_REGEX);

    // Explanation of STREAM_REGEX
    // All regex expression are wrapped in ( ) for capture.
    // A sequence of expression is iterative.
    // [...] denotes a character class.
    // . match any character except newline character (\n)
    // - match the character specified
    // \ means the next char is a character class, ex. d = digits (match any digit)
    // \w match any word character (a-zA-Z_) same as [a-zA-Z_]
    // Literal characters are not escaped, they are matched on the stream itself.
    // ^ match at beginning of line or the beginning of the string in non-multiline mode.
    // $ match at end of the line or at the end of the string in non-multiline mode.
    // ( - begin capture of subpattern within a pattern.
    // ) - end capture of subpattern.
    // \< start of word.
    // \> end of word.
    // pattern + - match the pattern 1 or more times. If possible, the matcher will match as many times as possible.
    // pattern ? - match the pattern once or not at all.

    private readonly IDateTime m_dateTime;

    public Parser(IDateTime dateTime)
    {
        m_dateTime = dateTime;
    }

    public Snapshot Parse(string fromDevice, Scale scale)
    {
        Snapshot result = Snapshot.Invalid(m_dateTime.Now, scale);

        // Group 1 is the address and goes unused; groups 2 to 5 are status, mode, weight and unit.
        Match match = Regex.Match(fromDevice, STREAM_REGEX, RegexOptions.IgnoreCase);

        if (match.Success)
        {
            string status = match.Groups[2].Value;
            string weighMode = match.Groups[3].Value;
            string weight = match.Groups[4].Value.Trim();
            string units = match.Groups[5].Value;

            // Mode and status are set before the weight is parsed, but a parse failure returns a
            // new invalid snapshot that discards them.
            ExtractMode(weighMode, ref result);
            ExtractStatus(status, ref result);

            string trimmedFieldToParse = TrimWeightSubsection(weight);

            if (!decimal.TryParse(trimmedFieldToParse, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal netWeight))
            {
                return Snapshot.Invalid(m_dateTime.Now, scale);
            }

            //This eval is displayed to the users, not expected to parse
           result = result with {
                Weight = new Weight
                {
                    Value = netWeight,
                    Units = ExtractUnits(units),
                    FormattedWeight = trimmedFieldToParse
                }
            };
        }
        else
        {
            return Snapshot.Invalid(m_dateTime.Now, scale);
        }

        return result;
    }

    private static void ExtractMode(string mode, ref Snapshot result)
    {
        // Only "GS" counts as static; every other mode code is dynamic.
        result = result with { Mode = (string.Compare(mode, "GS", StringComparison.OrdinalIgnoreCase) == 0 ? SnapshotMode.Static : SnapshotMode.Dynamic) };
    }

    private static void ExtractStatus(string status, ref Snapshot result)
    {
        bool motion = string.Compare(status, "US", StringComparison.OrdinalIgnoreCase) == 0;
        // Both "OL" and "UL" map to overload; motion is applied after overload and so overrides
        // it.
        bool overload = (string.Compare(status, "OL", StringComparison.OrdinalIgnoreCase) == 0) | (string.Compare(status, "UL", StringComparison.OrdinalIgnoreCase) == 0);

        result = result with { Status = SnapshotStatus.Valid };

        if (overload)
        {
            result = result with { Status = SnapshotStatus.Overload };
        }

        if (motion)
        {
            result = result with { Status = SnapshotStatus.Motion };
        }
    }

    private static WeightUnit ExtractUnits(string units)
    {
        var result = WeightUnit.Unknown;

        if (string.Compare(units, "lb", StringComparison.OrdinalIgnoreCase) == 0)
        {
            result = WeightUnit.Pound;
        }

        if (string.Compare(units, "kg", StringComparison.OrdinalIgnoreCase) == 0)
        {
            result = WeightUnit.Kilogram;
        }

        return result;
    }

    private static string TrimWeightSubsection(string response)
    {
        return response.Replace(" ", string.Empty);
    }
}
