/*
 * Base for research rewards built from a ResearchRewardDef. Subclasses read their typed def
 * through BaseDef and implement GiveReward and RemoveReward for a faction.
 */
using Base;
using Base.Defs;
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.Entities.Research.Reward
{
	public abstract class ResearchReward : Defineable
	{
		public BaseDef BaseDef { get; set; }

		public ResearchRewardDef Def => (ResearchRewardDef)BaseDef;

		public virtual bool RewardOnce { get; }

		/// <summary>
		/// Several subclasses override this to true.
		/// </summary>
		public virtual bool IsEffectReward { get; }

		public ResearchReward(ResearchRewardDef def)
		{
			BaseDef = def;
		}

		public void Init(BaseDef def, DefRepository repo)
		{
			BaseDef = def;
		}

		public abstract void GiveReward(GeoFaction faction);

		public abstract void RemoveReward(GeoFaction faction);
	}
}
