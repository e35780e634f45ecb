/*
 * Sets the actor's health to its minimum when first applied. A reapply of a status that is already
 * applied leaves health alone.
 */
using Base.Defs;
using Base.Entities.Statuses;
using Base.Serialization.General;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatus))]
	public class InstaKillStatus : TacStatus
	{
		public InstaKillStatusDef InstaKillStatusDef
		{
			get
			{
				return this.Def<InstaKillStatusDef>();
			}
		}

		public override void OnApply(StatusComponent statusComponent)
		{
			bool isApplied = this.Applied;
			base.OnApply(statusComponent);
			if (!isApplied)
			{
				base.TacticalActor.Health.SetToMin();
			}
		}
	}
}
