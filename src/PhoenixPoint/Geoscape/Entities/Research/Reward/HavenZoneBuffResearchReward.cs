/*
 * Adjusts the faction's haven output modifiers for food, deployment, production, research and the
 * global modifier. GiveReward adds each def value and RemoveReward subtracts the same values, so a
 * give followed by a remove restores the previous totals. Example: FoodModifier 0.1 raises FoodMod
 * from 0 to 0.1 and removal returns it to 0.
 */
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.Entities.Research.Reward
{
	public class HavenZoneBuffResearchReward : ResearchReward
	{
		private HavenZoneBuffResearchRewardDef _def => (HavenZoneBuffResearchRewardDef)base.BaseDef;

		public HavenZoneBuffResearchReward(ResearchRewardDef def)
			: base(def)
		{
		}

		public override void GiveReward(GeoFaction faction)
		{
			// The values add to whatever other rewards have already set, rather than replacing it.
			faction.FactionStatModifiers.HavenOutputModifiers.FoodMod += _def.FoodModifier;
			faction.FactionStatModifiers.HavenOutputModifiers.DeploymentMod += _def.DeploymentModifier;
			faction.FactionStatModifiers.HavenOutputModifiers.ProductionMod += _def.ProductionModifier;
			faction.FactionStatModifiers.HavenOutputModifiers.GlobalMod += _def.GlobalModifier;
			faction.FactionStatModifiers.HavenOutputModifiers.ResearchMod += _def.ResearchModifier;
		}

		public override void RemoveReward(GeoFaction faction)
		{
			// Subtracts the same def values in the same fields, undoing GiveReward.
			faction.FactionStatModifiers.HavenOutputModifiers.FoodMod -= _def.FoodModifier;
			faction.FactionStatModifiers.HavenOutputModifiers.DeploymentMod -= _def.DeploymentModifier;
			faction.FactionStatModifiers.HavenOutputModifiers.ProductionMod -= _def.ProductionModifier;
			faction.FactionStatModifiers.HavenOutputModifiers.GlobalMod -= _def.GlobalModifier;
			faction.FactionStatModifiers.HavenOutputModifiers.ResearchMod -= _def.ResearchModifier;
		}
	}
}
