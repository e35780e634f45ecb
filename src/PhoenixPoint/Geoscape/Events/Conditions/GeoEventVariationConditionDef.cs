/*
 * Base for event variation conditions. Subclasses answer either from an event context or from a
 * site plus a visiting faction, and share helpers for comparing integers and reading three-state
 * flags.
 */
using PhoenixPoint.Geoscape.Events.Eventus;
using PhoenixPoint.Geoscape.Levels;
namespace PhoenixPoint.Geoscape.Events.Conditions
{
	[Base.Defs.DontCreateDefaultDefInstance]
	public abstract class GeoEventVariationConditionDef : Base.Defs.BaseDef
	{
		public enum ComparisonOperator
		{
			None = 0,
			Less = 2,
			Greater = 4,
			Equal = 8,
			LessOrEqual = 0x10,
			GreaterOrEqual = 0x20
		}

		public enum BooleanCondition
		{
			None,
			False,
			True
		}

		public abstract bool IsTrue(GeoscapeEventContext context);

		public abstract bool IsTrueForSite(Entities.GeoSite site, GeoFaction visitingFaction);

		/// <summary>
		/// Compares a to b with the operator; None or any unlisted value yields true. For example,
		/// Compare(3, 5, Less) is true.
		/// </summary>
		public static bool Compare(int a, int b, ComparisonOperator condition)
		{
			bool result = true;
			switch (condition)
			{
			case ComparisonOperator.Less:
				result = a < b;
				break;
			case ComparisonOperator.Greater:
				result = a > b;
				break;
			case ComparisonOperator.Equal:
				result = a == b;
				break;
			case ComparisonOperator.LessOrEqual:
				result = a <= b;
				break;
			case ComparisonOperator.GreaterOrEqual:
				result = a >= b;
				break;
			}
			return result;
		}

		public static bool ConditionToBoolean(BooleanCondition condition)
		{
			// None and False both map to false, so callers test for None on their own.
			return condition == BooleanCondition.True;
		}
	}
}
