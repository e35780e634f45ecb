/*
 * Runs a melee bash for a tactical actor. Targets are found by a sphere cast around the source and
 * reduced to one random hit part per actor. They are cached per source position in the level's
 * situation cache. Activate runs BashCrt, which turns the actor, drives aim IK, waits for the
 * "ShootShot" animation event and applies the payload. It then spends charges and triggers return
 * fire. The def's BashWith value decides which equipment, bash point transform and damage dealer
 * are used, so damage, projectile count and disabled state all follow from it.
 */
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Effects;
using Base.Eventus;
using Base.Levels;
using Base.UI;
using Base.Utils;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.StructuralTargets;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Eventus.Contexts;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities;

/// <summary>
/// Implements IDamageDealer itself so the ability can be its own damage dealer in the modes that
/// have no weapon or bashing aspect.
/// </summary>
public class BashAbility : TacticalAbility, IDamageDealer, IAttackAbility
{
	/// <summary>
	/// Created on first use and reused for every bash. Equipment is only overwritten when there is
	/// bash equipment or a bashing aspect; otherwise it keeps its previous value.
	/// </summary>
	private TacActorAimingAbilityAnimActionDef.AimingAbilityContext _animActionContext;

	/// <summary>
	/// Created lazily by WallCast: one nearest hit on the BlockingAll layer.
	/// </summary>
	private PhysicsCast _wallCast;

	/// <summary>
	/// Reused by every target search; GetSphereCheckCast resets its radius and filter each time,
	/// and the caller sets the origin before each cast.
	/// </summary>
	private PhysicsCast _sphereCheckCast;

	public override int DisplayPriority
	{
		get
		{
			// A bash whose required abilities are unmet gets priority -1.
			if (!RequiredAbilitiesSatisfied())
			{
				return -1;
			}
			return base.DisplayPriority;
		}
	}

	public BashAbilityDef BashAbilityDef => (BashAbilityDef)BaseDef;

	public override bool HasValidTargets => GetTargets().Any();

	public override bool SimulatesDamage => true;

	private TacticalItem SourceTacticalItem => Source as TacticalItem;

	/// <summary>
	/// Only the selected-equipment mode (null means bare hands) and the source-weapon mode yield
	/// equipment. Both item modes yield null, so equipment checks and side-animator clips are
	/// skipped for them.
	/// </summary>
	private Equipment BashEquipment
	{
		get
		{
			switch (BashAbilityDef.BashWith)
			{
			case BashAbilityDef.BashingWith.SelectedEquipmentOrBareHands:
				return SelectedEquipment;
			case BashAbilityDef.BashingWith.SourceWeapon:
				return Equipment;
			default:
				return null;
			case BashAbilityDef.BashingWith.SourceItem:
			case BashAbilityDef.BashingWith.SourceItemBashAspect:
				return null;
			}
		}
	}

	/// <summary>
	/// Transform name to bash from: BashPoint when equipment is involved, NoEquipmentBashPoint for
	/// bare hands and for both item modes.
	/// </summary>
	private string BashPoint
	{
		get
		{
			if (BashAbilityDef.BashWith == BashAbilityDef.BashingWith.SelectedEquipmentOrBareHands)
			{
				if (SelectedEquipment != null)
				{
					return BashAbilityDef.BashPoint;
				}
				return BashAbilityDef.NoEquipmentBashPoint;
			}
			if (BashAbilityDef.BashWith == BashAbilityDef.BashingWith.SourceWeapon)
			{
				return BashAbilityDef.BashPoint;
			}
			return BashAbilityDef.NoEquipmentBashPoint;
		}
	}

	/// <summary>
	/// The source weapon, the source item's bashing aspect, or this ability for the other two
	/// modes. GetDamagePayload compares this to the ability itself, so it never delegates back to
	/// itself.
	/// </summary>
	private IDamageDealer BashDamageDealer
	{
		get
		{
			BashAbilityDef.BashingWith bashWith = BashAbilityDef.BashWith;
			if (bashWith == BashAbilityDef.BashingWith.SourceWeapon)
			{
				return TryGetWeapon();
			}
			if (bashWith == BashAbilityDef.BashingWith.SourceItemBashAspect)
			{
				return SourceTacticalItem.BashingAspect;
			}
			return this;
		}
	}

	private PhysicsCast WallCast
	{
		get
		{
			if (_wallCast == null)
			{
				_wallCast = new PhysicsCast
				{
					SingleResult = true
				};
				_wallCast.SetOrderByDistance();
				_wallCast.LayerMask = (int)UnityLayers.BlockingAll;
			}
			return _wallCast;
		}
	}

	/// <summary>
	/// Results are stored first under this ability in the situation cache, then under the exact
	/// source position. Later calls for the same position return the stored targets, including the
	/// same random part choices.
	/// </summary>
	public override IEnumerable<TacticalAbilityTarget> GetTargets(TacticalTargetData targetData, TacticalActorBase sourceActor, Vector3 sourcePosition)
	{
		TacSituationCache tacSituationCache = sourceActor.TacticalLevel.SituationCache;
		Dictionary<Vector3, IEnumerable<TacticalAbilityTarget>> targetsByPosition = null;
		if (!tacSituationCache.Cache.TryGetValue(this, out object cachedValue))
		{
			targetsByPosition = new Dictionary<Vector3, IEnumerable<TacticalAbilityTarget>>();
			tacSituationCache.Cache[this] = targetsByPosition;
		}
		else
		{
			targetsByPosition = cachedValue as Dictionary<Vector3, IEnumerable<TacticalAbilityTarget>>;
		}
		if (!targetsByPosition.TryGetValue(sourcePosition, out var targets))
		{
			IEnumerable<TacticalActorBase> targetActors = from x in GetTargetActors(targetData, sourceActor, sourcePosition)
				select x.Actor;
			// Hits are grouped by actor and one hit per actor is picked at random. An actor hit on
			// head and torso yields exactly one of the two.
			targets = from bodyPartsByActor in GetTargetsInSphere(targetData, sourceActor, sourcePosition, targetActors).GroupBy((TacticalAbilityTarget target) => target.Actor)
				select bodyPartsByActor.Shuffle().ToList().FirstOrDefault();
			targets = targets.ToCached();
			targetsByPosition[sourcePosition] = targets;
		}
		return targets;
	}

	/// <summary>
	/// The parameter must be a TacticalAbilityTarget, because BashCrt casts it to one.
	/// </summary>
	public override void Activate(object parameter = null)
	{
		base.Activate(parameter);
		PlayAction(BashCrt, parameter);
	}

	public override void Simulate(TacticalAbilityTarget target, DamagePredictor predictor)
	{
		// A disabled bash predicts no damage.
		if (IsEnabled())
		{
			// Swaps in this ability's own target for the same actor, so the prediction uses the
			// body part chosen for the cached target.
			target = GetTargets().FirstOrDefault((TacticalAbilityTarget x) => x.Actor == target.Actor);
			ApplyPayloadEffects(target, predictor);
		}
	}

	protected override AbilityDisabledState GetDisabledStateInternal(IgnoredAbilityDisabledStatesFilter filter)
	{
		// With equipment selected, melee-tagged equipment is refused. So is equipment lacking
		// hands, and two-handed equipment without a bash point; one-handed equipment without one
		// is still allowed. Bare hands need at least one usable hand.
		if (BashAbilityDef.BashWith == BashAbilityDef.BashingWith.SelectedEquipmentOrBareHands)
		{
			if (BashEquipment != null)
			{
				if (BashAbilityDef.MeleeWeaponTagDef != null && BashEquipment.GameTags.Contains(BashAbilityDef.MeleeWeaponTagDef))
				{
					return AbilityDisabledState.NoSuitableEquipment;
				}
				if (!BashEquipment.HasEnoughHandsToUse())
				{
					return AbilityDisabledState.NotEnoughHands;
				}
				if (!CanBashWith(BashEquipment) && BashEquipment.HandsToUse > 1)
				{
					return AbilityDisabledState.NoSuitableEquipment;
				}
			}
			else if (TacticalActor.GetUsableHands() <= 0)
			{
				return AbilityDisabledState.NotEnoughHands;
			}
		}
		if (BashAbilityDef.BashWith == BashAbilityDef.BashingWith.SourceWeapon)
		{
			Weapon weapon = BashEquipment as Weapon;
			// A source weapon without the bash point transform is refused even when the filter
			// ignores NoSuitableEquipment.
			if (weapon == null || weapon.FindTransform(BashPoint) == null)
			{
				return AbilityDisabledState.NoSuitableEquipment;
			}
			if (!filter.IsStateIgnored(AbilityDisabledState.NoSuitableEquipment) && (weapon == null || !weapon.IsUsable))
			{
				return AbilityDisabledState.NoSuitableEquipment;
			}
			// Bashing is refused while any main addon weapon on the source weapon is still usable.
			if (!filter.IsStateIgnored(AbilityDisabledState.NoSuitableEquipment) && weapon.GetAllMainAddons().OfType<Weapon>().Any((Weapon w) => w.IsUsable))
			{
				return AbilityDisabledState.NoSuitableEquipment;
			}
		}
		// A bashing aspect that reports zero projectiles per shot disables the ability as
		// NotEnoughHands.
		if (BashAbilityDef.BashWith == BashAbilityDef.BashingWith.SourceItemBashAspect && BashDamageDealer.GetProjectilesPerShot() == 0)
		{
			return AbilityDisabledState.NotEnoughHands;
		}
		return base.GetDisabledStateInternal(filter);
	}

	private bool CanBashWith(Equipment equipment)
	{
		// Checks the def's BashPoint directly; for equipment in the selected-equipment mode this
		// equals the BashPoint property.
		return equipment.FindTransform(BashAbilityDef.BashPoint) != null;
	}

	private TacActorAimingAbilityAnimActionDef.AimingAbilityContext GetAnimActionContext(TacticalAbilityTarget target)
	{
		if (_animActionContext == null)
		{
			_animActionContext = new TacActorAimingAbilityAnimActionDef.AimingAbilityContext
			{
				Ability = BashAbilityDef
			};
		}
		if (BashEquipment != null)
		{
			_animActionContext.Equipment = BashEquipment.EquipmentDef;
		}
		if (BashDamageDealer is BashingAspect)
		{
			_animActionContext.SubItems = SourceTacticalItem.BashingAspect.GetBashingItemDefs().ToArray();
			_animActionContext.Equipment = TacticalActor.Equipments.SelectedEquipment?.EquipmentDef;
		}
		// TargetHeight is the vertical part of the vector from the actor to the aim point. An aim
		// point 1.5 above the actor's position gives 1.5, negative when the aim point is lower.
		Vector3 toAimPoint = (target.DamageReceiver ?? target.Actor).GetAimPoint().position - TacticalActor.Pos;
		_animActionContext.TargetHeight = Vector3.Dot(toAimPoint, Vector3.up);
		return _animActionContext;
	}

	/// <summary>
	/// Overlap sphere on the Characters layer with radius equal to the target data range. It
	/// collects all results and ignores the ability's own actor.
	/// </summary>
	private PhysicsCast GetSphereCheckCast(TacticalTargetData targetData, TacticalActorBase sourceActor)
	{
		if (_sphereCheckCast == null)
		{
			_sphereCheckCast = new PhysicsCast
			{
				LayerMask = (int)UnityLayers.Characters,
				SingleResult = false,
				MaxDistance = 0f
			};
		}
		_sphereCheckCast.Sphere = new Sphere(Vector3.zero, targetData.Range);
		_sphereCheckCast.FilterPredicate = BaseMap.IgnoreActors(TacticalActorBase);
		return _sphereCheckCast;
	}

	/// <summary>
	/// True when a BlockingAll collider lies on the line between the two points.
	/// </summary>
	private bool IsClippingThroughWall(Vector3 origin, Vector3 destination)
	{
		WallCast.SetLine(origin, destination);
		return WallCast.Cast();
	}

	private IEnumerable<TacticalAbilityTarget> GetTargetsInSphere(TacticalTargetData targetData, TacticalActorBase sourceActor, Vector3 sourcePosition, IEnumerable<TacticalActorBase> targetActors)
	{
		PhysicsCast sphereCheckCast = GetSphereCheckCast(targetData, sourceActor);
		foreach (TacticalActorBase actor in targetActors)
		{
			TacticalActor tacticalActor = actor as TacticalActor;
			if (tacticalActor != null)
			{
				// The target dummy is placed at the actor's position only while the cast runs and
				// is deactivated before the results are read.
				tacticalActor.TargetDummy.PlaceForIdle(actor.Pos);
			}
			// The centre takes the source's horizontal position and the target's vertical
			// position, raised by the lower of the two vision heights. Source (2, 0, 5), target at
			// height 3, vision heights 1.7 and 1.2: the centre is (2, 4.2, 5).
			float visionHeight = Mathf.Min(sourceActor.TacticalPerceptionBase.VisionHeight, actor.TacticalPerceptionBase.VisionHeight);
			Vector3 sourceFlat = sourcePosition - Vector3.Dot(sourcePosition, Vector3.up) * Vector3.up;
			Vector3 targetHeightOffset = Vector3.Dot(actor.Pos, Vector3.up) * Vector3.up;
			Vector3 sphereCenter = sourceFlat + targetHeightOffset + visionHeight * Vector3.up;
			sphereCheckCast.Ray.origin = sphereCenter;
			sphereCheckCast.Cast();
			if (tacticalActor != null)
			{
				tacticalActor.TargetDummy.Deactivate();
			}
			foreach (CastResult result in sphereCheckCast.Results)
			{
				IDamageReceiver damageReceiver = DamageEffect.GetDamageReceiver(new EffectTarget
				{
					GameObject = result.Collider.gameObject
				});
				// Only colliders that belong to this candidate actor count; hits on neighbours in
				// range are dropped.
				if (damageReceiver == null || damageReceiver.GetActor() != actor)
				{
					continue;
				}
				// Structural target roots are yielded directly, without the body part or wall
				// checks.
				if (damageReceiver is StructuralTargetRootObjectDamageReceiver)
				{
					yield return new TacticalAbilityTarget(result.Collider.gameObject, damageReceiver.GetActor().Pos)
					{
						DamageReceiver = damageReceiver,
						Actor = damageReceiver.GetActor(),
						ActorGridPosition = damageReceiver.GetActor().Pos
					};
					continue;
				}
				if (!(damageReceiver is DamageTracker damageTracker))
				{
					continue;
				}
				if (!(damageTracker.Prototype is ItemSlot itemSlot))
				{
					continue;
				}
				// Only damage trackers for item slots whose first visible item is a body part
				// qualify.
				TacticalItem tacticalItem = itemSlot.GetAllDirectItems().FirstOrDefault((TacticalItem x) => x.IsVisible);
				// The wall test runs only when source and target are within 1 unit vertically. A
				// 0.5 height gap with a wall between centre and aim point rejects the part; a gap
				// of 2 keeps it regardless.
				if (tacticalItem == null || !tacticalItem.IsBodyPart || !(Mathf.Abs(Vector3.Dot(actor.Pos - sourceActor.Pos, Vector3.up)) > 1f || !IsClippingThroughWall(sphereCenter, damageReceiver.GetAimPoint().position)))
				{
					continue;
				}
				GameObject hitObject = result.Collider.gameObject;
				// A DamageProxy on the item replaces the hit collider as the target object.
				DamageProxy damageProxy = tacticalItem.GetAllComponents<DamageProxy>().FirstOrDefault();
				if (damageProxy != null)
				{
					hitObject = damageProxy.gameObject;
				}
				yield return new TacticalAbilityTarget(hitObject, damageReceiver.GetActor().Pos)
				{
					DamageReceiver = tacticalItem,
					Actor = tacticalItem.TacticalActorBase,
					ActorGridPosition = tacticalItem.TacticalActorBase.Pos
				};
			}
		}
	}

	/// <summary>
	/// Loops every frame until stopped, setting IK weight from the curve at animator layer 0's
	/// normalized time; BashCrt stops it after the animation.
	/// </summary>
	private IEnumerator<NextUpdate> UpdateAimIK(AnimationCurve aimIKCurve)
	{
		while (true)
		{
			TacticalActor.AimIK.solver.IKPositionWeight = aimIKCurve.Evaluate(TacticalActor.Animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
			yield return NextUpdate.NextFrame;
		}
	}

	private IEnumerator<NextUpdate> BashCrt(PlayingAction action)
	{
		TacticalAbilityTarget target = (TacticalAbilityTarget)action.Param;
		TacActorAimingAbilityAnimActionDef actorAnimAction = TacticalActor.ActorAnimActions.GetAnimAction<TacActorAimingAbilityAnimActionDef>(GetAnimActionContext(target));
		Transform bashTransform = GetBashTransform();
		// The default action clip is overridden before playing, so DoActionAnimation plays the
		// chosen bash clip.
		TacticalActor.AnimatorOverrides[TacticalActor.ActorAnimActions.TacActorAnimActionsDef.DefaultActionClip] = actorAnimAction.Clip;
		TacticalActor.AnimatorOverrides.ApplyOverrides();
		Vector3 toTarget = target.Actor.Pos - TacticalActor.Pos;
		yield return Timing.Call(TacticalActor.TacticalNav.Face(toTarget));
		bool hasAimIK = TacticalActor.AimIK != null;
		IUpdateable updateAimAIKCrt = null;
		// Aim IK is set up only when both the IK component and a bash transform exist. It steers
		// the bash transform toward the target's aim point.
		if (hasAimIK && bashTransform != null)
		{
			TacticalActor.AimIK.solver.transform = bashTransform;
			TacticalActor.AimIK.solver.target = TacticalActor.GetAimIKTargetTransform(TacticalActor.AimIK);
			TacticalActor.AimIK.solver.target.position = target.DamageReceiver.GetAimPoint().position;
			TacticalActor.AimIK.enabled = true;
			updateAimAIKCrt = Timing.Start(UpdateAimIK(actorAnimAction.AimIKWeightCurve));
		}
		if (actorAnimAction.SubAnimParam != null && BashEquipment != null && BashEquipment.SideAnimator != null && actorAnimAction.SubAnimParam.AnimatorHasParam(BashEquipment.SideAnimator))
		{
			ActivateEquipmentClips(BashEquipment);
			actorAnimAction.SubAnimParam.SetAnimatorParam(BashEquipment.SideAnimator);
		}
		yield return Timing.Call(DoActionAnimation(false));
		// The trail is looked up on Equipment, not BashEquipment, and is shown only from the swing
		// until the animation ends.
		Transform weaponTrail = Equipment?.FindTransform(BashAbilityDef.WeaponTrailExtPoint);
		if ((bool)weaponTrail)
		{
			weaponTrail.gameObject.SetActive(value: true);
		}
		// Damage lands on the animation's "ShootShot" event, waited for with a 10f timeout.
		yield return Timing.Call(AnimEvents.WaitForEvent("ShootShot", 10f));
		if (BashAbilityDef.HitEvent != null)
		{
			TacActorEventContext context = new TacActorEventContext(TacticalActor, TacticalActor, TacticalActor.transform, target);
			GameUtl.Game().GetComponent<EventusManager>().PlayEventDirect(BashAbilityDef.HitEvent, context);
		}
		if (!IsSilent)
		{
			// A non-silent bash increments the known counter for every faction.
			TacticalFactionVision.IncrementKnownCounterToAll(TacticalActorBase);
		}
		ApplyPayloadEffects(target);
		yield return Timing.Call(WaitForActionAnimationEnd());
		// Source-weapon bashes always spend ConsumedCharges, which may be 0; bashing-aspect bashes
		// only spend when it is above 0. Without a source weapon nothing is spent.
		if (BashAbilityDef.BashWith == BashAbilityDef.BashingWith.SourceWeapon || (BashAbilityDef.BashWith == BashAbilityDef.BashingWith.SourceItemBashAspect && BashAbilityDef.ConsumedCharges > 0))
		{
			TryGetWeapon()?.CommonItemData.ModifyCharges(-(int)BashAbilityDef.ConsumedCharges);
		}
		// Cleanup runs whenever the actor has aim IK, even if no bash transform was set up and the
		// IK loop never started.
		if (hasAimIK)
		{
			if (updateAimAIKCrt != null)
			{
				updateAimAIKCrt.Stop();
			}
			TacticalActor.AimIK.enabled = false;
			TacticalActor.AimIK.solver.transform = null;
			TacticalActor.AimIK.solver.target = null;
		}
		if ((bool)weaponTrail)
		{
			weaponTrail.gameObject.SetActive(value: false);
		}
		yield return Timing.Call(TacticalActor.TacticalLevel.ReturnFire(TacticalActor, null, target));
	}

	/// <summary>
	/// Both the damage origin and the effect position are the receiver's aim point.
	/// </summary>
	private EffectTarget GetEffectTarget(TacticalAbilityTarget target, DamagePredictor predictor = null)
	{
		IDamageReceiver damageReceiver = target.DamageReceiver;
		Transform aimPoint = damageReceiver.GetAimPoint();
		DamageEffect.Params param = new DamageEffect.Params
		{
			DamageOrigin = aimPoint.position,
			Predictor = predictor
		};
		return new EffectTarget
		{
			Position = damageReceiver.GetAimPoint().position,
			Object = target.DamageReceiver,
			GameObject = target.GameObject,
			Param = param
		};
	}

	/// <summary>
	/// Applies one damage accumulation per projectile and stops early if the actor dies. With 3
	/// projectiles and death on the second, the third is skipped.
	/// </summary>
	private void ApplyPayloadEffects(TacticalAbilityTarget target, DamagePredictor predictor = null)
	{
		EffectTarget effectTarget = GetEffectTarget(target, predictor);
		bool isPrediction = predictor != null;
		IDamageDealer bashDamageDealer = BashDamageDealer;
		DamagePayload damagePayload = GetDamagePayload();
		int projectilesPerShot = bashDamageDealer.GetProjectilesPerShot();
		Vector3 direction = default(Vector3);
		CastHit castHit = default(CastHit);
		// Only real hits get a direction and cast hit, from the actor's vision point to the
		// target; predictions keep the defaults.
		if (!isPrediction)
		{
			direction = target.GetWorkingPosition() - TacticalActor.VisionPoint;
			castHit.Point = target.DamageReceiver.GetAimPoint().position;
			castHit.Collider = target.GameObject.GetComponent<Collider>();
			castHit.Normal = direction.normalized;
		}
		for (int i = 0; i < projectilesPerShot; i++)
		{
			if (target.Actor.IsDead)
			{
				break;
			}
			DamageAccumulation damageAccumulation = null;
			damagePayload.AccumulateDamage(ref damageAccumulation, castHit, direction, bashDamageDealer, predictor, effectTarget);
			// Predictions and payloads without visuals apply damage at once; otherwise a
			// projectile is spawned at the target, hit immediately and given impact events first.
			if (isPrediction || damagePayload.ProjectileVisuals == null)
			{
				damageAccumulation.ApplyAddedDamage();
				continue;
			}
			Quaternion projectileRotation = Quaternion.LookRotation(direction);
			Projectile projectile = Repo.Instantiate<Projectile>(damagePayload.ProjectileVisuals, null, target.GetWorkingPosition(), projectileRotation);
			projectile.Setup(TacticalActor, this, TryGetWeapon());
			projectile.OnProjectileHit(castHit);
			foreach (DamageResult targetDamageResult in damageAccumulation.GetAllTargetDamageResults())
			{
				projectile.SendImpactEvents(targetDamageResult, projectileRotation);
			}
			projectile.OnTrajectoryEnd();
			damageAccumulation.ApplyAddedDamage();
		}
	}

	/// <summary>
	/// Only the selected-equipment and source-item modes resolve a transform; the other modes
	/// return null, so BashCrt skips aim IK for them. Source-item mode searches the item for
	/// NoEquipmentBashPoint.
	/// </summary>
	private Transform GetBashTransform()
	{
		Transform bashTransform = null;
		switch (BashAbilityDef.BashWith)
		{
		case BashAbilityDef.BashingWith.SelectedEquipmentOrBareHands:
			if (SelectedEquipment != null)
			{
				bashTransform = SelectedEquipment.OwnedTransforms.FirstOrDefault((Transform t) => t.name == BashPoint);
			}
			else
			{
				bashTransform = TacticalActor.AddonsManager.FindTransform(BashPoint);
			}
			break;
		case BashAbilityDef.BashingWith.SourceItem:
			bashTransform = SourceTacticalItem.OwnedTransforms.FirstOrDefault((Transform t) => t.name == BashPoint);
			break;
		}
		return bashTransform;
	}

	/// <summary>
	/// Replaces the equipment's side-animator default action clip with its shoot pose. It returns
	/// unchanged without a shoot anim action and logs an error when the pose clip is missing.
	/// </summary>
	private void ActivateEquipmentClips(Equipment equipment)
	{
		TacItemShootAnimActionDef animAction = equipment.EquipmentDef.TacticalItemAnimations.GetAnimAction<TacItemShootAnimActionDef>(equipment);
		if (!animAction)
		{
			return;
		}
		AnimationClip shootPose = animAction.ShootPose;
		if (!shootPose)
		{
			Debug.LogError($"Equipment {this} has equipment shoot anim action, but the clips is not set");
			return;
		}
		equipment.SideAnimatorOverrides[equipment.EquipmentDef.TacticalItemAnimations.DefaultActionClip] = shootPose;
		equipment.SideAnimatorOverrides.ApplyOverrides();
	}

	/// <summary>
	/// First cached target whose target actor matches, or null.
	/// </summary>
	public TacticalAbilityTarget TryGetSpecificActorTargetData(TacticalActorBase targetActor)
	{
		foreach (TacticalAbilityTarget target in GetTargets())
		{
			if (target.GetTargetActor() == targetActor)
			{
				return target;
			}
		}
		return null;
	}

	public DamagePayload GetDamagePayload()
	{
		if (BashDamageDealer == this)
		{
			return BashAbilityDef.DamagePayload;
		}
		return BashDamageDealer.GetDamagePayload();
	}

	/// <summary>
	/// A melee bash damage effect derives damage from the actor and Equipment. Any other effect
	/// generates it from the payload plus the actor's bonus attack damage.
	/// </summary>
	public float GetDamage()
	{
		if (GetDamagePayload().TryGetDamageEffectDef() is MeleeBashDamageEffectDef { EnduranceToDamageCoefficient: var enduranceToDamageCoefficient, MeleeWeaponTagDef: var meleeWeaponTagDef })
		{
			return MeleeBashDamageEffect.GetDamageValue(TacticalActor, Equipment, enduranceToDamageCoefficient, meleeWeaponTagDef);
		}
		return GetDamagePayload().GenerateDamageValue(TacticalActor.CharacterStats.BonusAttackDamage);
	}

	/// <summary>
	/// The payload derives the range from the origin target data range and the actor's bonus attack
	/// range.
	/// </summary>
	public float GetMaxRange()
	{
		return GetDamagePayload().GetAbilityMaxRangeByDeliveryType(OriginTargetData.Range, TacticalActor.CharacterStats.BonusAttackRange);
	}

	/// <summary>
	/// Used as the projectile loop count when this ability is its own damage dealer.
	/// </summary>
	public int GetProjectilesPerShot()
	{
		return GetDamagePayload().GenerateProjectilesPerShot(TacticalActor.CharacterStats.BonusProjectilesPerShot);
	}

	public Weapon TryGetWeapon()
	{
		return Source as Weapon;
	}

	public TacticalActor GetTacticalActor()
	{
		return TacticalActor;
	}

	public bool IsSilent
	{
		get
		{
			// Silent when the tag check on the skill tags and the shared silent tags passes;
			// otherwise the bash weapon decides.
			if (!global::Base.Global.ContainsSubset(BashAbilityDef.SkillTags, TacticalActor.SharedData.SharedGameTags.SilentTags))
			{
				return CheckSilentWeapon();
			}
			return true;
		}
	}

	/// <summary>
	/// Only a Weapon as bash equipment can make the bash silent; bare hands and item modes never do
	/// here.
	/// </summary>
	private bool CheckSilentWeapon()
	{
		if (BashEquipment is Weapon weapon)
		{
			return weapon.IsAttackSilent(TacticalActorBase);
		}
		return false;
	}

	public TacticalAbilityTarget GetAttackActorTarget(TacticalActorBase actor, AttackType attackType)
	{
		// The attack type does not change the result.
		return TryGetSpecificActorTargetData(actor);
	}
}
