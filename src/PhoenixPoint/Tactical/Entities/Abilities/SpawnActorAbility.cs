/*
 * Spawns a new tactical actor at a chosen position for the acting unit. Activate queues
 * SpawnActorCrt as a played action. That coroutine picks the deploy position, optionally turns the
 * actor, and plays the action animation. It then builds instance data through GetActorInstanceData
 * and passes it, with the component set generated alongside it, to ActorSpawner.
 * GetActorInstanceData writes that component set into a field that InstanceComponentSetDef reads,
 * so the instance data must be built before the component set is used for spawning. GetTargets
 * drops any target that lies within the actor's navigation agent radius.
 */
using Base.Cameras;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Abilities;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Levels.ActorDeployment;
using PhoenixPoint.Tactical.Cameras;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Levels;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  public class SpawnActorAbility : TacticalAbility
  {
    /// <summary>
    /// Holds the component set from the latest GetActorInstanceData call that had a
    /// TacCharacterDef; each such call replaces it, and without a TacCharacterDef it keeps its old
    /// value or stays null.
    /// </summary>
    private ComponentSetDef _generatedComponentSetDef;

    public SpawnActorAbilityDef SpawnActorAbilityDef
    {
      get
      {
        return this.Def<SpawnActorAbilityDef>();
      }
    }

    private ComponentSetDef InstanceComponentSetDef
    {
      get
      {
        // GetActorInstanceData is called only for its side effect of filling the cached set; the
        // returned data and the zero position are thrown away.
        if ((UnityEngine.Object) this._generatedComponentSetDef == (UnityEngine.Object) null)
          this.GetActorInstanceData(Vector3.zero);
        return this._generatedComponentSetDef;
      }
    }

    public override bool HasValidTargets
    {
      get
      {
        // True when at least one target passes the distance filter in the GetTargets override
        // below.
        return this.GetTargets().Any<TacticalAbilityTarget>();
      }
    }

    public override bool ShouldForceViewInWaitingState
    {
      get
      {
        return true;
      }
    }

    public override void Activate(object parameter)
    {
      base.Activate(parameter);
      // The parameter comes back as action.Param, and SpawnActorCrt casts it to a
      // TacticalAbilityTarget.
      this.PlayAction(new Func<PlayingAction, IEnumerator<NextUpdate>>(this.SpawnActorCrt), parameter);
    }

    /// <summary>
    /// Builds the spawn data from one of three sources: the def's character template, a copy of
    /// this actor (UseSelfAsTemplate), or empty data when no TacCharacterDef is set. All three then
    /// get the same position, rotation, faction and AI fields.
    /// </summary>
    protected virtual TacActorInstanceData GetActorInstanceData(Vector3 deployPos)
    {
      TacActorInstanceData instanceData = (TacActorInstanceData) null;
      if ((UnityEngine.Object) this.SpawnActorAbilityDef.TacCharacterDef != (UnityEngine.Object) null)
      {
        PhoenixPoint.Tactical.Entities.ActorsInstance.TacCharacterData characterData = this.SpawnActorAbilityDef.TacCharacterDef.InstanceData as PhoenixPoint.Tactical.Entities.ActorsInstance.TacCharacterData;
        // Template path: the component set and the instance data both come straight from the def's
        // character data.
        if (!this.SpawnActorAbilityDef.UseSelfAsTemplate)
        {
          this._generatedComponentSetDef = characterData.GenerateInstanceComponentSetDef();
          instanceData = characterData.GenerateInstanceData() as TacActorInstanceData;
        }
        else
        {
          // Self path: keeps the template's component set layout, but takes appearance, tags, base
          // stats, health and body parts from this actor's serialization data.
          TacActorInstanceData serializationData = this.TacticalActor.SerializationData as TacActorInstanceData;
          PhoenixPoint.Tactical.Entities.ActorsInstance.TacCharacterData tacCharacterData = new PhoenixPoint.Tactical.Entities.ActorsInstance.TacCharacterData();
          tacCharacterData.ComponentSetTemplate = characterData.ComponentSetTemplate;
          tacCharacterData.ViewElementDef = serializationData.OverrideViewElement;
          tacCharacterData.GameTags = serializationData.AdditionalGameTags.ToArray();
          tacCharacterData.Strength = serializationData.BaseStrength;
          tacCharacterData.Speed = serializationData.BaseSpeed;
          tacCharacterData.Will = serializationData.BaseWill;
          // Health is floored to an int, so 7.9 becomes 7.
          tacCharacterData.CurrentHealth = Mathf.FloorToInt(serializationData.Health);
          tacCharacterData.CurrentWP = -1;
          tacCharacterData.Name = serializationData.OverrideName.LocalizationKey;
          tacCharacterData.BodypartItemsData = serializationData.BodypartItems;
          tacCharacterData.EquipmentItemsData = new List<ItemData>();
          // Of the actor's equipment, only the selected item is carried over. It is matched by
          // ItemDef against the serialized equipment, and the first match wins.
          if (this.TacticalActor.Equipments.SelectedEquipment != null)
          {
            ItemData itemData = serializationData.EquipmentItems.FirstOrDefault<ItemData>((Func<ItemData, bool>) (x => (UnityEngine.Object) x.ItemDef == (UnityEngine.Object) this.TacticalActor.Equipments.SelectedEquipment.ItemDef));
            if (itemData != null)
            {
              // Body-mounted selected equipment goes with the body parts; any other selected item
              // becomes the spawn's only equipment entry.
              if (this.TacticalActor.Equipments.SelectedEquipment.IsMountedToBody)
                tacCharacterData.BodypartItemsData.Add(itemData);
              else
                tacCharacterData.EquipmentItemsData.Add(itemData);
            }
          }
          // The component set is regenerated from the assembled data so it reflects the copied
          // parts, and is cached for InstanceComponentSetDef.
          tacCharacterData.ComponentSetTemplate = tacCharacterData.GenerateInstanceComponentSetDef();
          this._generatedComponentSetDef = tacCharacterData.ComponentSetTemplate;
          instanceData = tacCharacterData.GenerateInstanceData() as TacActorInstanceData;
        }
      }
      else
        instanceData = new TacActorInstanceData();
      instanceData.Source = (object) this.SpawnActorAbilityDef;
      // OverrideTransform makes the spawn use the Pos and Rot set here; the rotation and side copy
      // the spawning actor.
      instanceData.OverrideTransform = true;
      instanceData.Pos = deployPos;
      instanceData.Rot = this.TacticalActor.Rot;
      instanceData.FactionDef = this.TacticalActor.TacticalFaction.TacticalFactionDef;
      instanceData.MissionParticipant = this.TacticalActor.MissionParticipant;
      instanceData.AIActorData = new AIActorData();
      return instanceData;
    }

    protected virtual IEnumerator<NextUpdate> SpawnActorCrt(PlayingAction action)
    {
      TacticalAbilityTarget abilityTarget = (TacticalAbilityTarget) action.Param;
      Vector3 workingPosition = abilityTarget.GetWorkingPosition();
      // A NaN working position falls back to the first valid target's PositionToApply.
      Vector3 deployPos = workingPosition.IsNaN() ? this.GetTargets().FirstOrDefault<TacticalAbilityTarget>().PositionToApply : workingPosition;
      Vector3 direction = deployPos - this.TacticalActor.Pos;
      // Spawning on the actor's own spot gives a zero vector, so Vector3.back stands in to leave
      // something to snap.
      if (direction.Equals(Vector3.zero, 1E-05f))
        direction = Vector3.back;
      // Facing is snapped to one of the orthogonal grid directions.
      Vector3 forward = TacticalMap.SnapToDirection(direction, TacticalMap.OrthogonalGridDirections);
      if (this.SpawnActorAbilityDef.FacePosition)
        yield return Timing.Call(this.TacticalActor.TacticalNav.Face(forward, false));
      if (this.SpawnActorAbilityDef.OverrideDefaultActionAnimation)
      {
        // Swaps the actor's default action clip for this ability's clip; the clip is null when the
        // ability has no simple anim action.
        AnimationClip animClip = this.TacticalActor.ActorAnimActions.GetAnimAction<TacActorSimpleAbilityAnimActionDef>((TacticalAbility) this)?.Clip;
        AnimationClip defaultActionClip = this.TacticalActor.ActorAnimActions.TacActorAnimActionsDef.DefaultActionClip;
        this.TacticalActor.AnimatorOverrides[defaultActionClip] = animClip;
        this.TacticalActor.AnimatorOverrides.ApplyOverrides();
      }
      yield return Timing.Call(this.DoActionAnimation(false));
      yield return Timing.Call(this.OnActionDo(abilityTarget));
      // Built after the animation and the OnActionDo hook, right before spawning, so the component
      // set read on the next line is the one generated here.
      TacActorInstanceData actorInstanceData = this.GetActorInstanceData(deployPos);
      TacticalActor spawnedActor = ActorSpawner.SpawnActor<TacticalActor>(this.InstanceComponentSetDef, actorInstanceData, true);
      // The spawn takes the spawner's shown mode, so it is only as visible as its creator.
      spawnedActor.TacticalActorView.SetShownMode(this.TacticalActor.TacticalActorView.ShownMode);
      if (this.SpawnActorAbilityDef.PlaySpawningActorAnimation)
      {
        AnimationClip animClip = spawnedActor.ActorAnimActions.GetAnimAction<TacActorSimpleAbilityAnimActionDef>((TacticalAbility) this)?.Clip;
        AnimationClip defaultActionClip = spawnedActor.ActorAnimActions.TacActorAnimActionsDef.DefaultActionClip;
        spawnedActor.AnimatorOverrides[defaultActionClip] = animClip;
        spawnedActor.AnimatorOverrides.ApplyOverrides();
        spawnedActor.Animator.Play("Action", 0);
        // The camera is hinted only when the spawner is shown at or above the def's
        // ShownModeToTrack.
        if (this.SpawnActorAbilityDef.HintCamera && this.TacticalActor.TacticalActorViewBase.ShownMode >= this.SpawnActorAbilityDef.ShownModeToTrack)
        {
          this.TacticalActor.CameraDirector.Hint(CameraDirectorHint.AbilityActivated, (CameraDirectorParams) new TacAbilityDirectorParams((TacticalAbility) this));
          // The handler is declared before it is assigned so the lambda can unsubscribe itself; it
          // clears the hint when the spawned actor's ActionEnd event fires.
          Action<AnimationEvent> actionEndEvent = null;
          actionEndEvent = (Action<AnimationEvent>) (animEvent =>
          {
            this.TacticalActor.CameraDirector.RemoveHint(CameraDirectorHint.AbilityActivated);
            spawnedActor.AnimEvents.RemoveEvent("ActionEnd", actionEndEvent);
          });
          spawnedActor.AnimEvents.AddEvent("ActionEnd", actionEndEvent);
        }
      }
      if (this.SpawnActorAbilityDef.WaitsForActionEnd)
      {
        yield return Timing.Call(this.WaitForActionAnimationEnd());
        // Animations are refreshed after the wait so the override clip applied earlier no longer
        // drives the spawner.
        this.TacticalActor.RefreshAnimations();
      }
      spawnedActor.RestartAbilities();
      // Scales the spawn's maximum action points; for example, ActorActionPoints 0.5 with a
      // maximum of 4 sets 2.
      float actionPoints = this.SpawnActorAbilityDef.ActorActionPoints * (float) spawnedActor.CharacterStats.ActionPoints.Max;
      spawnedActor.CharacterStats.ActionPoints.Set(actionPoints, true);
      yield return Timing.Call(this.OnActorSpawned(spawnedActor));
    }

    /// <summary>
    /// An empty hook that runs after the action animation starts and before the actor is spawned.
    /// </summary>
    protected virtual IEnumerator<NextUpdate> OnActionDo(TacticalAbilityTarget target)
    {
      yield break;
    }

    /// <summary>
    /// Marks the spawned actor with the def's SpawnedActorTag.
    /// </summary>
    protected virtual IEnumerator<NextUpdate> OnActorSpawned(TacticalActor spawnedActor)
    {
      GameTagsList tagsToAdd = new GameTagsList();
      tagsToAdd.Add((GameTagDef) this.SpawnActorAbilityDef.SpawnedActorTag);
      spawnedActor.AddGameTags(tagsToAdd);
      yield break;
    }

    public override IEnumerable<TacticalAbilityTarget> GetTargets(
      TacticalTargetData targetData,
      TacticalActorBase sourceActor,
      Vector3 sourcePosition)
    {
      foreach (TacticalAbilityTarget abilityTarget in base.GetTargets(targetData, sourceActor, sourcePosition))
      {
        // Distance is measured from this actor's position, not from sourcePosition. For example,
        // with an agent radius of 0.5, a target 0.3 away is dropped and one 0.6 away is kept.
        if ((double) Vector3.Distance(abilityTarget.PositionToApply, this.TacticalActor.Pos) > (double) this.TacticalActor.TacticalNav.AgentNavSettings.AgentRadius)
          yield return abilityTarget;
      }
    }
  }
}
