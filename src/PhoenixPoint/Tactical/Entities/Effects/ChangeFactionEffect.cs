/*
 * Moves the tactical actor at an effect target into the faction named by the definition. Its
 * mission participant kind comes from the mission's data for that faction. Afterwards the actor's
 * AI alert flag is set to whether its new faction is controlled by AI.
 */
using Base.Entities.Effects;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects;

public class ChangeFactionEffect : Effect
{
	public ChangeFactionEffectDef ChangeFactionEffectDef => (ChangeFactionEffectDef)BaseDef;

	protected override void OnApply(EffectTarget target)
	{
		base.OnApply(target);
		TacticalActorBase actorFromTransform = TacUtil.GetActorFromTransform<TacticalActorBase>(target.GameObject.transform);
		// Without an actor, the effect only logs an error and changes nothing.
		if (actorFromTransform == null)
		{
			Debug.LogError($"Tactical actor not found in effect target! Effect: {ChangeFactionEffectDef}, Source: {Source}");
			return;
		}
		TacticalFaction tacticalFaction = actorFromTransform.TacticalLevel.GetTacticalFaction(ChangeFactionEffectDef.FactionDef);
		TacMissionFactionData missionFactionData = actorFromTransform.TacticalLevel.TacMission.GetMissionFactionData(tacticalFaction.TacticalFactionDef);
		// A faction without mission data gets participant value 0.
		TacMissionParticipant participant = (TacMissionParticipant)((missionFactionData != null) ? ((int)missionFactionData.ParticipantKind) : 0);
		actorFromTransform.SetFaction(tacticalFaction, participant);
		actorFromTransform.AIActor.IsAlerted = actorFromTransform.TacticalFaction.IsControlledByAI;
	}
}
