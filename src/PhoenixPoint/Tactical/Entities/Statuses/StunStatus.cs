/*
 * Effect status that, besides running its effect, takes a share of the stunned actor's action
 * points away, sized by StunStatusDef.ActionPointsReduction.
 */
using Base.Defs;
using Base.Entities.Statuses;
using Base.Serialization.General;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacEffectStatus))]
	public class StunStatus : TacEffectStatus
	{
		public StunStatusDef StunStatusDef => this.Def<StunStatusDef>();

		/// <summary>
		/// Called when status gets applied in a <see cref="T:PhoenixPoint.Tactical.Entities.TacticalActor" />.
		/// </summary>
		/// <param name="statusComponent"></param>
		public override void OnApply(StatusComponent statusComponent)
		{
			var applied = Applied;
			base.OnApply(statusComponent);

			// On the first application it shows the notification and runs the base effect
			// directly, which skips the action point cut below.
			if (!applied)
			{
				ShowStatusNotification();
				base.ApplyEffect();
			}
		}

		public override void ApplyEffect()
		{
			if (UnapplyRequested || ActorIsImmune(TacticalActorBase))
			{
				return;
			}

			base.ApplyEffect();

			if (TacticalActor == null)
			{
				return;
			}

			// Example: with 4 maximum AP and a reduction of 0.75, 3 AP are subtracted.
			TacticalActor.CharacterStats.ActionPoints.Subtract((float)TacticalActor.CharacterStats.ActionPoints.Max * StunStatusDef.ActionPointsReduction);
		}
	}
}
