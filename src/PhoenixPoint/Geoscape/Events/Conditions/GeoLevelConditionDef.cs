/*
 * Event condition on global geoscape state: an enabled DLC entitlement, an event-system variable
 * compared to a number or to another variable, and the alien faction's SDI. The level comes from
 * the site when there is one, else from the current level, and each check is skipped at its
 * default.
 */
using Base.Core;
using Base.Defs;
using Base.Platforms;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Geoscape.Events.Eventus;
using PhoenixPoint.Geoscape.Levels;
namespace PhoenixPoint.Geoscape.Events.Conditions
{
	[DontCreateDefaultDefInstance]
	public class GeoLevelConditionDef : GeoEventVariationConditionDef
	{
		public string Variable;

		public string VariableCompareToVariable;

		public int VariableCompareToNumber;

		public ComparisonOperator VariableCompareOperator;

		public int SDI;

		public ComparisonOperator SDICompareOperator;

		public EntitlementDef DLC;

		public override bool IsTrue(GeoscapeEventContext context)
		{
			return IsTrueForSite(context.Site, context.TriggeringFaction);
		}

		public override bool IsTrueForSite(Entities.GeoSite site, GeoFaction visitingFaction)
		{
			GeoLevelController geoLevelController = site?.GeoLevel;
			if (geoLevelController == null)
			{
				geoLevelController = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
			}
			// The DLC check runs first, before any variable is read.
			if (DLC != null && !GameUtl.GameComponent<PhoenixGame>().IsDlcEnabled(DLC))
			{
				return false;
			}
			if (VariableCompareOperator != 0)
			{
				int variable = geoLevelController.EventSystem.GetVariable(Variable);
				// An empty VariableCompareToVariable means the fixed number is used. For example,
				// a variable at 3 with GreaterOrEqual and number 2 passes.
				int comparedValue = (Base.Global.IsNullOrEmpty(VariableCompareToVariable) ? VariableCompareToNumber : geoLevelController.EventSystem.GetVariable(VariableCompareToVariable));
				if (!Compare(variable, comparedValue, VariableCompareOperator))
				{
					return false;
				}
			}
			if (SDICompareOperator != 0 && !Compare(geoLevelController.AlienFaction.SDI, SDI, SDICompareOperator))
			{
				return false;
			}
			return true;
		}
	}
}
