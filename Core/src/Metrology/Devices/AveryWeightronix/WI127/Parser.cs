/*
 * Turns one WI-127 reply frame into a snapshot by reading fixed positions: weight at characters 1
 * to 7, mode at 8, a status code at 9 and units at 10 and 11. Parse starts from an invalid
 * snapshot and replaces mode, status and weight only after the weight text parses. An unreadable
 * weight therefore leaves Gross, Invalid, zero and Unknown units.
 */
using System.Globalization;
using Data;
using Common;

namespace Core.Metrology.Devices.AveryWeightronix.WI127;

/// <summary>
/// This is the implementation of the Avery Weightronix WI-127 parser.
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

		var weight = fromDevice.Substring(1, 7).Replace(" ", "");

		// Float style with invariant culture accepts a leading minus and a dot separator, so
		// "-12.5" parses to -12.5 whatever the machine culture.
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
		// Only 'G' or 'g' gives Gross; any other character at position 8 gives Net.
		var mode = response[8].ToString();
		return result with
		{
			Mode = (string.Compare(mode, "g", StringComparison.OrdinalIgnoreCase) == 0) ? Metrology.Data.SnapshotMode.Gross : Metrology.Data.SnapshotMode.Net
		};
	}

	static Metrology.Data.Snapshot ExtractStatus(string response, Metrology.Data.Snapshot result)
	{
		// Code '1' gives Motion, '2' gives Overload and any other character gives Valid. Both
		// checks can never be true at once, so their order below does not change the result.
		var statusCode = response[9].ToString();
		var motion = string.Compare(statusCode, "1", StringComparison.OrdinalIgnoreCase) == 0;
		var overload = string.Compare(statusCode, "2", StringComparison.OrdinalIgnoreCase) == 0;

		var status = Metrology.Data.SnapshotStatus.Valid;
		if (overload)
		{
			status = Metrology.Data.SnapshotStatus.Overload;
		}

		if (motion)
		{
			status = Metrology.Data.SnapshotStatus.Motion;
		}


		return result with
		{
			Status = status
		};
	}

	static Metrology.Data.WeightUnit ExtractUnits(string response)
	{
		// Spaces are removed, so "t " becomes "t" for MetricTon, while "tn" maps to ShortTon.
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
