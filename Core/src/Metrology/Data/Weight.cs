namespace Core.Metrology.Data;

/// <summary>
///     This is the implementation of the Weight interface for the system.
/// </summary>
public record Weight
{
	public string StreamUnits()
	{
		// These are single-letter unit codes. Metric ton, Unknown and any other unit all become a
		// space.
		return Units switch
		{
			WeightUnit.Kilogram => "K",
			WeightUnit.Pound => "L",
			WeightUnit.ShortTon => "T",
			_ => " "
		};
	}

	public override string ToString()
	{
		return $"{FormattedWeight} {Common.EnumAbbreviationAttribute.FromMember(Units)}";
	}

	/// <summary>
	/// A weight whose text is never set prints as "0", which is what invalid snapshots show.
	/// </summary>
	public string FormattedWeight { get; init; } = "0";

	public WeightUnit Units { get; init; } = WeightUnit.Pound;

	public decimal Value { get; init; }
}
