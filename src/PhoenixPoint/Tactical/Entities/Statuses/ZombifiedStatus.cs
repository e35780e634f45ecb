/*
 * Damage-over-time status that turns its actor into a zombie. On first application it reports the
 * actor as dead with the source actor as killer, records a target faction, fills will points and
 * removes overwatch. On every application it moves the actor into that faction and grants the
 * zombified ability, removing the infected status when that ability is first added. Each tick
 * deals a rounded-up share of endurance, and the level-lowering step does nothing. A second
 * zombified status on the same actor is discarded and passes its source to the existing one.
 */
using Base.Serialization.General;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses;

[SerializeType(InheritCustomCreateFrom = typeof(TacStatus))]
public class ZombifiedStatus : DamageOverTimeStatus
{
	[SerializeMember]
	public TacticalFactionDef TargetFaction;

	public ZombifiedStatusDef ZombifiedStatusDef => (ZombifiedStatusDef)BaseDef;

	public override float Value => 1f;

	public override void OnApply(Base.Entities.Statuses.StatusComponent statusComponent)
	{
		// Applied is read before the base call, so the one-time steps run only for a status not
		// already applied. A reapplication reuses the stored TargetFaction.
		bool applied = Applied;
		base.OnApply(statusComponent);
		if (!applied)
		{
			TacticalActorBase sourceTacticalActorBase = TacUtil.GetSourceTacticalActorBase(Source);
			if (sourceTacticalActorBase == null)
			{
				// Only logged; a source without an actor keeps the actor's current faction as the
				// target.
				Debug.LogError($"Invalid Zombified status source {Source}! Couldn't find TacticalActor.");
			}
			TacticalLevel.ActorDied(new DeathReport(TacticalActor)
			{
				Killer = sourceTacticalActorBase
			});
			TargetFaction = (sourceTacticalActorBase != null) ? sourceTacticalActorBase.TacticalFaction.TacticalFactionDef : TacticalActor.TacticalFaction.TacticalFactionDef;
			TacticalActor.CharacterStats.WillPoints.SetToMax();
			OverwatchStatus status = statusComponent.GetStatus<OverwatchStatus>();
			if (status != null)
			{
				statusComponent.UnapplyStatus(status);
			}
		}
		TacMissionFactionData missionFactionData = TacticalLevel.TacMission.GetMissionFactionData(TargetFaction);
		// As with a faction change, missing mission data gives participant 0.
		TacMissionParticipant participant = (TacMissionParticipant)((missionFactionData != null) ? ((int)missionFactionData.ParticipantKind) : 0);
		TacticalActor.SetFaction(TacticalActor.TacticalLevel.GetTacticalFaction(TargetFaction), participant);
		TacticalActor.AIActor.IsAlerted = TacticalActor.IsControlledByAI;
		if (TacticalActor.GetAbilityWithDef<Base.Entities.Abilities.Ability>(ZombifiedStatusDef.ZombifiedAbilityDef) == null)
		{
			TacticalActor.AddAbility(ZombifiedStatusDef.ZombifiedAbilityDef, this);
			InfectedStatus infectedStatus = TacticalActor.Status.GetStatus<InfectedStatus>(ZombifiedStatusDef.InfectedStatusDef);
			if (infectedStatus != null)
			{
				statusComponent.UnapplyStatus(infectedStatus);
			}
		}
	}

	public override void ApplyEffect()
	{
		// Example: endurance 25 at 0.1 gives 2.5, rounded up to 3 damage per tick.
		_damageAccum.InitialAmount = Mathf.Ceil((float)TacticalActor.CharacterStats.Endurance * ZombifiedStatusDef.HealthDegradationPercentage);
		base.ApplyEffect();
	}

	public override void LowerDamageOverTimeLevel(float amount = 1f)
	{
	}

	protected override void ShowStatusNotification(float? value = null)
	{
	}

	public override bool StackAndUnapplyIfExists(Base.Entities.Statuses.StatusComponent statusComponent, float levelValue)
	{
		ZombifiedStatus status = statusComponent.GetStatus<ZombifiedStatus>(ZombifiedStatusDef);
		if (status != null)
		{
			statusComponent.UnapplyStatus(this);
			// The notification is shown only when the new source's faction differs from the
			// actor's current faction.
			if ((object)TacUtil.GetSourceTacticalActorBase(Source)?.TacticalFaction != (object)TacticalActor.TacticalFaction)
			{
				TacticalActor.TacticalActorView.ShowNotification("Status", new object[] { this });
			}
			status.Source = Source;
			return true;
		}
		TacticalActor.TacticalActorView.ShowNotification("Status", new object[] { this });
		return false;
	}
}
