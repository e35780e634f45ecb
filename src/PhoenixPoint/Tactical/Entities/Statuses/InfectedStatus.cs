/*
 * A damage-over-time status tied to a faction. On apply, the faction is taken from a stored
 * FactionDef or from the actor that caused the status. ApplyEffect is hooked to that faction's
 * start-of-turn event and unhooked on unapply. Stacking merges infections of the same faction and
 * makes infections of different factions lower each other.
 */
using Base.Entities.Statuses;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacEffectStatus))]
	public class InfectedStatus : DamageOverTimeStatus
	{
		public InfectedStatusDef InfectedStatusDef
		{
			get
			{
				return (InfectedStatusDef)this.BaseDef;
			}
		}

		public override void OnApply(StatusComponent statusComponent)
		{
			// A set FactionDef, such as one restored by serialization, is used directly. Otherwise
			// the source actor supplies the faction and becomes the Source.
			if (this.FactionDef != null)
			{
				TacticalLevelController levelController = Base.Core.GameUtl.CurrentLevel()?.GetComponent<TacticalLevelController>();
				this._tacticalFaction = levelController.GetTacticalFaction(this.FactionDef);
			}
			else
			{
				TacticalActorBase sourceActor = TacUtil.GetSourceTacticalActorBase(this.Source);
				this.Source = sourceActor;
				this._tacticalFaction = sourceActor.TacticalFaction;
				this.FactionDef = this._tacticalFaction.TacticalFactionDef.FactionDef;
			}
			base.OnApply(statusComponent);
			// Subscribed after base.OnApply, so the effect is driven by the owning faction's turn
			// start.
			this._tacticalFaction.StartTurnEvent += new TacticalFaction.FactionTurnEvent(ApplyEffect);
		}

		public override void StartTurn()
		{
			// The inherited flag is set before the base call, so the base turn handling sees it.
			this._doNotApplyEffectThisTurn = true;
			base.StartTurn();
		}

		public override void EndTurn()
		{
			this._doNotApplyEffectThisTurn = true;
			base.EndTurn();
		}

		/// <summary>
		/// Returns true whenever a matching status exists. Example, different factions: existing
		/// value 3 and incoming level 2 lower this one by 3 and the existing one by 2. The existing
		/// Value is read before it is lowered.
		/// </summary>
		public override bool StackAndUnapplyIfExists(StatusComponent statusComponent, float levelValue)
		{
			InfectedStatus status = statusComponent.GetStatus<InfectedStatus>(this.InfectedStatusDef);
			if (status != null)
			{
				if (status.FactionDef == this.FactionDef)
				{
					this.RequestUnapply(statusComponent);
					status.AddDamageOverTimeLevel(levelValue);
				}
				else
				{
					float Value = status.Value;
					this.LowerDamageOverTimeLevel(Value);
					status.LowerDamageOverTimeLevel(levelValue);
				}
				return true;
			}
			return false;
		}

		public override void OnUnapply()
		{
			base.OnUnapply();
			this._tacticalFaction.StartTurnEvent -= new TacticalFaction.FactionTurnEvent(ApplyEffect);
		}

		[SerializeMember]
		public PPFactionDef FactionDef;

		/// <summary>
		/// Not serialized; it is rebuilt from FactionDef in OnApply.
		/// </summary>
		private TacticalFaction _tacticalFaction;
	}
}
