using Base.Defs;
using Base.Entities.Statuses;
using Base.Serialization.General;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatus))]
	public class TacStatsModifyStatus : TacStatus
	{
		public TacStatsModifyStatusDef TacStatsModifyStatusDef => this.Def<TacStatsModifyStatusDef>();

		public override void OnApply(StatusComponent statusComponent)
		{
			bool applied = Applied;
			base.OnApply(statusComponent);
			// A refused instant status is never unapplied, so its modifiers would stay for good.
			if (UnapplyRequested && IsInstant)
			{
				return;
			}

			foreach (StatsModifierPopup statsModifier in TacStatsModifyStatusDef.StatsModifiers)
			{
				StatusComponent.AddStatModification(statsModifier.StatModification);

				//Fix for Senecio FieldSense not showing number popup while also making it not annoyingly show on every new turn start.
				if (!applied && !string.IsNullOrWhiteSpace(statsModifier.PopupInfoMessageId))
				{
					this.TacticalActor.TacticalActorView.ShowNotification(statsModifier.PopupInfoMessageId, statsModifier.StatModification.Value);
				}
			}
		}

		public override void OnUnapply()
		{
			base.OnUnapply();

			foreach (StatsModifierPopup statsModifier in TacStatsModifyStatusDef.StatsModifiers)
			{
				StatusComponent.RemoveStatModification(statsModifier.StatModification);
			}
		}
	}
}
