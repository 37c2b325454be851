using Data;

namespace Core.Metrology.Data;

/// <summary>
/// This class provides some extension methods to make working with our enums easier.
/// </summary>
public static class WeighUnitExtensions
{
	public static bool UnitEquals(this WeightUnit weightUnit, Units uom)
	{
		// A unit equals a stored unit only in these four pairs. Unknown never equals anything.
		return weightUnit switch
		{
			WeightUnit.Pound when uom == Units.Pounds => true,
			WeightUnit.Kilogram when uom == Units.Kilogram => true,
			WeightUnit.ShortTon when uom == Units.ShortTon => true,
			WeightUnit.MetricTon when uom == Units.MetricTon => true,
			_ => false
		};
	}
}
