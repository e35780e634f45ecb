/*
 * Adds the def's ability cost modification to the tactical actor while applied, and removes it on
 * unapply. Both steps are skipped when the status isn't on a tactical actor.
 */
using Base.Defs;
using Base.Entities.Statuses;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Abilities;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatus))]
	public class ChangeAbilitiesCostStatus : TacStatus
	{
		public ChangeAbilitiesCostStatusDef ChangeAbilitiesCostStatusDef
		{
			get
			{
				return this.Def<ChangeAbilitiesCostStatusDef>();
			}
		}

		public override void OnApply(StatusComponent statusComponent)
		{
			base.OnApply(statusComponent);
			if (this.TacticalActor)
			{
				// The same object from the def is passed again on removal, which pairs the two
				// calls.
				this.TacticalActor.AddAbilityCostModification(this.ChangeAbilitiesCostStatusDef.AbilityCostModification);
			}
		}

		public override void OnUnapply()
		{
			base.OnUnapply();
			if (this.TacticalActor)
			{
				this.TacticalActor.RemoveAbilityCostModification(this.ChangeAbilitiesCostStatusDef.AbilityCostModification);
			}
		}
	}
}
