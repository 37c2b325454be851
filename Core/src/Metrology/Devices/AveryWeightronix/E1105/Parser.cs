/*
 * Turns one E1105 reply frame into a snapshot by reading fixed character positions: weight at 1 to
 * 7, mode at 8, units at 10 and 11, and status at 13 and 14. Parse starts from an invalid snapshot
 * and replaces mode, status and weight only once the weight text parses as a number. A frame with
 * an unreadable weight therefore comes back as Gross, Invalid, zero and Unknown units.
 */
using System.Globalization;
using Data;
using Common;

namespace Core.Metrology.Devices.AveryWeightronix.E1105;

/// <summary>
/// This is the implementation of the Avery Weightronix E1105 parser.
/// </summary>
public class Parser : IWeightDataParser
{
	readonly IDateTime m_dateTime;

	public Parser(IDateTime dateTime)
	{
		m_dateTime = dateTime;
	}

	public Metrology.Data.Snapshot Parse(string fromDevice, Scale scale)
	{
		// INFO: intentionally creating invalid weight, we'll update it if the following parsing succeeds
		var result = Metrology.Data.Snapshot.Invalid(m_dateTime.Now, scale);

		// Spaces are stripped, so "  125.5" becomes "125.5", and that text is also kept as
		// FormattedWeight. A frame shorter than eight characters throws here.
		var weight = fromDevice.Substring(1, 7).Replace(" ", "");

		if (decimal.TryParse(weight, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
		{
			result = ExtractStatus(fromDevice, ExtractMode(fromDevice, result));

			result = result with
			{
				Weight = new Metrology.Data.Weight
				{
					Value = value,
					Units = ExtractUnits(fromDevice),
					FormattedWeight = weight
				}
			};
		}

		return result;
	}

	static Metrology.Data.Snapshot ExtractMode(string response, Metrology.Data.Snapshot result)
	{
		var mode = response[8].ToString();
		return result with
		{
			Mode = (string.Compare(mode, "g", StringComparison.OrdinalIgnoreCase) == 0) ? Metrology.Data.SnapshotMode.Gross : Metrology.Data.SnapshotMode.Net
		};
	}

	static Metrology.Data.Snapshot ExtractStatus(string response, Metrology.Data.Snapshot result)
	{
		// The field is lowercased, then compared case-insensitively with "U", so "U " or "u" gives
		// Overload and anything else, even blanks, gives Valid. This parser never produces Motion.
		var status = response.Substring(13, 2).Replace(" ", "").ToLower();
		var overload = string.Compare(status, "U", StringComparison.OrdinalIgnoreCase) == 0;

		return result with
		{
			Status = overload
				? Metrology.Data.SnapshotStatus.Overload
				: Metrology.Data.SnapshotStatus.Valid
		};
	}

	static Metrology.Data.WeightUnit ExtractUnits(string response)
	{
		// Spaces are removed from the two-character field, so "t " becomes "t" and maps to
		// MetricTon, while "tn" maps to ShortTon.
		var units = response.Substring(10, 2).Replace(" ", "").ToLower();
		if (string.Compare(units, "lb", StringComparison.OrdinalIgnoreCase) == 0)
		{
			return Metrology.Data.WeightUnit.Pound;
		}

		if (string.Compare(units, "kg", StringComparison.OrdinalIgnoreCase) == 0)
		{
			return Metrology.Data.WeightUnit.Kilogram;
		}

		if (string.Compare(units, "tn", StringComparison.OrdinalIgnoreCase) == 0)
		{
			return Metrology.Data.WeightUnit.ShortTon;
		}

		if (string.Compare(units, "t", StringComparison.OrdinalIgnoreCase) == 0)
		{
			return Metrology.Data.WeightUnit.MetricTon;
		}

		return Metrology.Data.WeightUnit.Unknown;
	}
}
