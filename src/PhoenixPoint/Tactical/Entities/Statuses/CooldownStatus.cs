/*
 * Rolls a random duration from the def's MinTurns to MaxTurns range each time the status is
 * applied, before base.OnApply runs.
 */
using Base.Entities.Statuses;
using Base.Serialization.General;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatus))]
	public class CooldownStatus : TacStatus
	{
		public CooldownStatusDef CooldownStatusDef
		{
			get
			{
				return (CooldownStatusDef)this.BaseDef;
			}
		}

		public override void OnApply(StatusComponent statusComponent)
		{
			// Random.Range with ints excludes the upper bound, hence the +1. MinTurns 2 and
			// MaxTurns 4 give 2, 3 or 4.
			this.CooldownStatusDef.DurationTurns = UnityEngine.Random.Range(this.CooldownStatusDef.MinTurns, this.CooldownStatusDef.MaxTurns + 1);
			base.OnApply(statusComponent);
		}
	}
}
