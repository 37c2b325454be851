/*
 * Turns one fixed-layout text reply into a Snapshot for the given scale. Characters 1 to 8 hold
 * the weight, character 9 the unit, 10 the mode and 11 the status, each read by position. The
 * result starts as an invalid snapshot stamped with the current time and is filled in only when
 * the weight field parses as a number.
 */
using System.Globalization;
using Common;
using Core.Metrology.Data;
using Data;

namespace Core.Metrology.Devices.Virtui2
{
    public class Parser : IWeightDataParser
    {
        private readonly IDateTime m_dateTime;

        public Parser(IDateTime dateTime)
        {
            m_dateTime = dateTime;
        }

        public Snapshot Parse(string fromDevice, Scale scale)
        {
            // If the weight does not parse, this invalid snapshot is returned unchanged.
            var result = Snapshot.Invalid(m_dateTime.Now, scale);

            var weight = TrimWeightSubsection(fromDevice);

            // Float style with the invariant culture accepts a sign, a point and an exponent but
            // no thousands separator, so "1,234" fails and leaves the snapshot invalid.
            if (decimal.TryParse(weight, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
            {
                // Needs at least 12 characters. Mode and status are set before the weight is
                // added.
                result = ExtractStatus(fromDevice, ExtractMode(fromDevice, result));
                result = result with
                {
                    Weight = new Weight
                    {
                        Value = value,
                        Units = ExtractUnits(fromDevice),
                        FormattedWeight = weight
                    }
                };
            }

            return result;
        }

        private static Snapshot ExtractMode(string response, Snapshot result)
        {
            var modeChar = response.Substring(10, 1);

            // "n" in either case gives Net and anything else gives Gross.
            return result with {Mode = string.Compare(modeChar, "n", StringComparison.OrdinalIgnoreCase) != 0 ? SnapshotMode.Gross : SnapshotMode.Net};
        }

        private static Snapshot ExtractStatus(string response, Snapshot result)
        {
            // All four flags test the same character, so at most one is true and the order of the
            // checks below does not matter. Any other character, such as a space, leaves the
            // status Valid.
            var motion = string.Compare(response.Substring(11, 1), "m", StringComparison.OrdinalIgnoreCase) == 0;
            var overload = string.Compare(response.Substring(11, 1), "o", StringComparison.OrdinalIgnoreCase) == 0;
            var invalid = string.Compare(response.Substring(11, 1), "i", StringComparison.OrdinalIgnoreCase) == 0;
            var centerOfZero = string.Compare(response.Substring(11, 1), "z", StringComparison.OrdinalIgnoreCase) == 0;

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

            return result with { Status = status };
        }

        private static WeightUnit ExtractUnits(string response)
        {
            var unitType = response.Substring(9, 1);

            if (string.Compare(unitType, "l", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return WeightUnit.Pound;
            }

            if (string.Compare(unitType, "k", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return WeightUnit.Kilogram;
            }

            if (string.Compare(unitType, "t", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return WeightUnit.ShortTon;
            }

            // A space in the unit position means metric ton, not missing units.
            if (string.Compare(unitType, " ", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return WeightUnit.MetricTon;
            }

            return WeightUnit.Unknown;
        }

        private static string TrimWeightSubsection(string response)
        {
            // Needs at least 9 characters. Inner spaces are removed as well, so " 12 34.5" becomes
            // "1234.5".
            return response.Substring(1, 8)
                .Replace(" ",
                    string.Empty);
        }
    }
}
