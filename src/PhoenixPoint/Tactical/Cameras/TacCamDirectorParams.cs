/*
 * Carries the tactical context a camera director reads: the acting actor and the ability target.
 * Origin and target transforms and positions are derived from these, falling back to the base
 * parameters. Subclasses add orbit-camera aim points, the triggering ability with its weapon, or
 * an animation event ID. Logging strings grow by appending each level's fields to the base text.
 */
using Base.Cameras;
using Base.Utils.Maths;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Weapons;
using System;
using UnityEngine;
namespace PhoenixPoint.Tactical.Cameras
{
  public class TacCamDirectorParams : CameraDirectorParams
  {
    public TacticalActorBase ActorBase;
    public TacticalAbilityTarget AbilityTarget;

    public override Transform Origin => !((UnityEngine.Object) this.ActorBase != (UnityEngine.Object) null) ? (Transform) null : this.ActorBase.transform;

    public override Vector3 OriginPosition => !((UnityEngine.Object) this.Origin != (UnityEngine.Object) null) ? base.OriginPosition : this.Origin.position;

    /// <summary>
    /// Target order: the target actor's transform, else the ability target's game object transform,
    /// else null.
    /// </summary>
    public override Transform Target => !((UnityEngine.Object) this.TargetActor != (UnityEngine.Object) null) ? (!((UnityEngine.Object) this.AbilityTarget?.GameObject != (UnityEngine.Object) null) ? (Transform) null : this.AbilityTarget.GameObject.transform) : this.TargetActor.transform;

    public override Vector3 TargetPosition => this.AbilityTarget?.GetWorkingPosition() ?? base.TargetPosition;

    /// <summary>
    /// Shares the ActorBase field; reading gives null when ActorBase is not a TacticalActor.
    /// </summary>
    public TacticalActor Actor
    {
      get => this.ActorBase as TacticalActor;
      set => this.ActorBase = (TacticalActorBase) value;
    }

    /// <summary>
    /// Uses the ability target's actor first, else the actor owning its damage receiver, else null.
    /// </summary>
    public TacticalActorBase TargetActor => !((UnityEngine.Object) this.AbilityTarget?.Actor != (UnityEngine.Object) null) ? (this.AbilityTarget?.DamageReceiver == null ? (TacticalActorBase) null : this.AbilityTarget.DamageReceiver.GetActor()) : this.AbilityTarget.Actor;

    protected override string LogString()
    {
      string str = base.LogString();
      if (this.AbilityTarget != null)
        str += string.Format(", {0}", (object) this.AbilityTarget);
      return str;
    }
  }
  public class TacOrbitCamDirectorParams : TacCamDirectorParams
  {
    public Vector3 StepoutPosition = Utl.Vector3NaN;

    /// <summary>
    /// Origin and target switch to the actors' aim points instead of their root transforms.
    /// </summary>
    public override Transform Origin => this.Actor.GetAimPoint() ?? base.Origin;

    public override Transform Target => !((UnityEngine.Object) this.TargetActor != (UnityEngine.Object) null) ? base.Target : this.TargetActor.GetAimPoint();
  }
  public class TacAbilityDirectorParams : TacCamDirectorParams
  {
    public TacticalAbility Ability { get; private set; }

    public ShootAbility ShootAbility => this.Ability as ShootAbility;

    /// <summary>
    /// Null for any ability that is not a ShootAbility, which is what the shoot filters test for.
    /// </summary>
    public Weapon Weapon => this.ShootAbility == null ? (Weapon) null : this.ShootAbility.Weapon;

    public TacAbilityDirectorParams(TacticalAbility ability)
    {
      this.Actor = ability.TacticalActor;
      this.Ability = ability;
    }

    protected override string LogString()
    {
      string str = base.LogString();
      if (this.Ability != null)
        str = str + ", Ability: " + this.Ability.GetType().Name;
      return str;
    }
  }
  public class TacAnimationEventCamDirectorParams : TacCamDirectorParams
  {
    public string AnimationEventID = "";
  }
}
