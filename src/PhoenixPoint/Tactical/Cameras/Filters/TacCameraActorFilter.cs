/*
 * Filters camera events by a tactical actor taken from the director parameters. The abstract
 * ActorFilter looks up the parameters by its FilterFrom hints, picks the acting actor or the
 * target by ActorMatchSource, and hands it to MatchActor. Each subclass tests one trait: shown
 * visibility state, viewer faction, view definition, or a tag on the selected weapon. GetName
 * builds a readable label from the hints, the source and the tested value.
 */
using Base;
using Base.Cameras;
using Base.Cameras.Filters;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.Cameras.Filters
{
    public class TacCameraActorKnownStateFilterDef : ActorFilter, INode
  {
    public KnownState[] KnownStates;

    public override bool MatchActor(TacticalActorBase actor)
    {
      if ((UnityEngine.Object) actor == (UnityEngine.Object) null)
        return false;
      // Listed states are alternatives, so a match with any one of them passes.
      return ((IEnumerable<KnownState>) this.KnownStates).Contains<KnownState>(actor.TacticalActorViewBase.ShownMode);
    }

    public string GetName()
    {
      string name = "";
      // Joins the state names with " or ", so two states X and Y give "X or Y"; an empty array
      // leaves the name blank.
      if (this.KnownStates.Length != 0)
        name = Global.GetName((Enum) this.KnownStates[0]);
      for (int index = 1; index < this.KnownStates.Length; ++index)
        name = name + " or " + Global.GetName((Enum) this.KnownStates[index]);
      return string.Join<CameraDirectorHint>("/", (IEnumerable<CameraDirectorHint>) this.FilterFrom) + " " + this.ActorMatchSource.ToString() + " is " + name;
    }
  }
  public class TacCameraActorViewerFactionFilterDef : ActorFilter, INode
  {
    /// <summary>
    /// Null actors and actors that are not a TacticalActor fall through the null-conditional to
    /// false.
    /// </summary>
    public override bool MatchActor(TacticalActorBase actor) => (actor as TacticalActor)?.IsFromViewerFaction ?? false;

    public string GetName() => string.Join<CameraDirectorHint>("/", (IEnumerable<CameraDirectorHint>) this.FilterFrom) + " " + this.ActorMatchSource.ToString() + " is player";
  }
  public class TacCameraActorViewFilterDef : ActorFilter, INode
  {
    public TacticalActorViewBaseDef TacticalActorViewBaseDef;

    public override bool MatchActor(TacticalActorBase actor) => (UnityEngine.Object) this.TacticalActorViewBaseDef == (UnityEngine.Object) actor?.TacticalActorViewBase.TacticalActorViewBaseDef;

    public string GetName() => string.Join<CameraDirectorHint>("/", (IEnumerable<CameraDirectorHint>) this.FilterFrom) + " " + this.ActorMatchSource.ToString() + " is " + this.TacticalActorViewBaseDef.ViewElementDef.Name;
  }
  public class TacCameraWeaponTraitFilterDef : ActorFilter, INode
  {
    public GameTagDef WeaponTag;

    public override bool MatchActor(TacticalActorBase actor)
    {
      TacticalActor tacticalActor = actor as TacticalActor;
      if (!(actor is TacticalActor))
        return false;
      // Null when there is no selected weapon; the next line turns both null and false into a
      // non-match.
      bool? weaponHasTag = tacticalActor.Equipments.SelectedWeapon?.GameTags.Contains(this.WeaponTag);
      return weaponHasTag.GetValueOrDefault() == true & weaponHasTag.HasValue;
    }

    public string GetName() => string.Join<CameraDirectorHint>("/", (IEnumerable<CameraDirectorHint>) this.FilterFrom) + " " + this.ActorMatchSource.ToString() + " weapon has " + this.WeaponTag.name;
  }
  public abstract class ActorFilter : CameraFilterDef
  {
    public ActorMatchSource ActorMatchSource;
    public CameraDirectorHint[] FilterFrom;

    public override bool Filter(CameraDirectorState state)
    {
      bool matched = false;
      TacCamDirectorParams @params = state.GetParams(this.FilterFrom) as TacCamDirectorParams;
      // Any ActorMatchSource other than Actor or Target leaves matched false. Missing or
      // non-tactical params pass null to MatchActor, so MatchActor must accept null.
      switch (this.ActorMatchSource)
      {
        case ActorMatchSource.Actor:
          matched = this.MatchActor(@params?.ActorBase);
          break;
        case ActorMatchSource.Target:
          matched = this.MatchActor(@params?.TargetActor);
          break;
      }
      return matched;
    }

    public abstract bool MatchActor(TacticalActorBase actor);
  }
}
