/*
 * Kills a tactical actor, either by playing a death animation first or by turning it straight into
 * a ragdoll driven by the hit's impact force. The Die coroutine stops navigation, drops items,
 * settles mount statuses and unmounts the actor. It then returns early for off-map actors and
 * actors tagged to hide their body. After that, the chosen path either ends without physics when
 * there is no main rigidbody, or ragdolls the body, pushes it, lets it settle for fixed times and
 * snaps the actor onto the floor. Each of the three ways out of Die ends with PostProcessDeath.
 */
using Base.Cameras;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Abilities;
using Base.Entities.Statuses;
using Base.UI;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Tactical.Cameras;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Eventus.Contexts;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	public class RagdollDieAbility : DieAbility
	{
		/// <summary>
		/// Created at the start of Die and reused later for the camera hint and for the collision
		/// proxies' event context.
		/// </summary>
		private TacticalAbilityTarget _abilityTarget;

		public RagdollDieAbilityDef RagdollDieAbilityDef => this.Def<RagdollDieAbilityDef>();


		public override bool HasValidTargets => true;


		public override bool IsEnabled(IAbilityDisabledStatesFilter filter = null) => true;


		public Vector3 GetCenterOfMass()
		{
			var rigidbody = TacticalActor.GetComponentInChildren<Rigidbody>();
			var worldPosition = rigidbody.transform.position + rigidbody.centerOfMass;
			return worldPosition;
		}


		public bool IsRagdolling() =>
			TacticalActor.AddonsManager.CollidersRagdollMode == CollidersRagdollActivationMode.Ragdoll;


		protected override IEnumerator<NextUpdate> Die(PlayingAction action)
		{
			yield return Timing.Call(StopNavigation());

			_abilityTarget = new TacticalAbilityTarget(TacticalActor, AttackType.Regular);
			// Read before TryUnmount so that the later branch knows whether the actor died while
			// mounted.
			bool wasMounted = TacticalActor.IsMounted;

			DropItems();
			SpawnDeathEffect();

			TryApplyStatusesToMount();
			TryUnapplyStatusesFromMount();

			TryUnmount();

			// Off-map actors and hide-body actors skip all animation and physics, and only one
			// frame is yielded before the actor is deactivated.
			if (TacticalActor.IsOffMap || TacticalActor.GameTags.FindTagsOfType<HideBodyOnDeathTagDef>().Any())
			{
				yield return NextUpdate.NextFrame;
				DeactivateActor();

				PostProcessDeath();
				yield break;
			}

			// The direct cast requires the action parameter to be a DeathReport.
			DeathReport deathReport = (DeathReport)action.Param;
			Vector3 impactForce = deathReport.ImpactForce;

			TacticalActor.TacticalNav.SetShouldCarveNavMesh(DieAbilityDef.BodyBlocksNav);

			if (!deathReport.SuppressCamera)
			{
				TacticalActor.CameraDirector.Hint(
					CameraDirectorHint.Die,
					new TacCamDirectorParams
					{
						Actor = TacticalActor,
						AbilityTarget = _abilityTarget,
					});
			}

			Rigidbody mainRigidbody = null;
			if (RagdollDieAbilityDef.HasRigidbody)
			{
				mainRigidbody = TacticalActor.AddonsManager.RigRoot.GetComponentInChildren<Rigidbody>(AddonPhysicsCrashHackFix.HierarchyCouldBeDisabled);
				// A missing rigidbody is only logged, and the null value then sends the death
				// through the no-physics exit.
				if (mainRigidbody == null)
				{
					Debug.LogError($"{this.TacticalActorBase} trying to die with ragdoll, but no main rigidbody found {this.RagdollDieAbilityDef.name}", this.TacticalActorBase);
				}
			}

			Debug.Log($"Actor {TacticalActor.name} died with force {impactForce.magnitude} from {TacticalActor.LastDamageSource?.GetType().Name}", TacticalActor);
			// The animation path needs an unmounted actor plus either a weak hit or no main
			// rigidbody. With the default threshold of 1500, an unmounted actor hit with a force
			// of 1200 plays Die. A hit of 2000, or any mounted actor, skips the animation and only
			// fires the death clip's voice event.
			if ((impactForce.magnitude <= RagdollDieAbilityDef.UseForceOnlyThreshold || mainRigidbody == null) && !wasMounted)
			{
				// kind of a precaution that can mess things up if developer oversees to set Reaction on animation controller state defs
				Animator.ResetTrigger("Reaction");
				Animator.SetTrigger("Die");

				// Waits for the animation's Ragdoll event, with 10 passed as the timeout.
				yield return Timing.Call(AnimEvents.WaitForEvent("Ragdoll", 10f));

				// The hit force is thrown away here: 70% of deaths fall backwards, and the chosen
				// direction is scaled to ForceAfterAnimation, which is 600 by default.
				bool fallBackwards = UnityEngine.Random.Range(0f, 1f) < 0.7f;
				Debug.Log("Actor " + TacticalActor.name + " died Ragdoll fall direction: " + (fallBackwards ? "backwards" : "forward"), TacticalActor);
				impactForce = fallBackwards ? -TacticalActor.transform.forward : TacticalActor.transform.forward;
				impactForce = impactForce.normalized * RagdollDieAbilityDef.ForceAfterAnimation;
			}
			else
			{
				var deathClip = TacticalActor.ActorAnimActions.ActiveIdleClips.Death;
				// Finds the first death-clip event whose object parameter name contains Voice and
				// fires it by hand, since no death animation plays on this path.
				var soundEvent = Array.FindIndex(deathClip.events, e =>
				{
					return e.objectReferenceParameter != null && e.objectReferenceParameter.name.Contains("Voice");
				});
				if (soundEvent != -1)
				{
					TacticalActor.AnimEvents.OnAnimEvent(deathClip.events[soundEvent]);
				}
			}

			DeactivateActor();

			// Without a main rigidbody there is no ragdoll: the body stays where it is, the camera
			// hint is dropped unless it was suppressed or the actor is off-map, and the death ends
			// here.
			if (mainRigidbody == null)
			{
				if (TacticalActor.TacticalNav.NavObstacle.GetEnabled())
				{
					yield return Timing.Call(TacticalActor.TacticalNav.NavObstacleEnable(DieAbilityDef.BodyBlocksNav));
				}

				if (!deathReport.SuppressCamera && !TacticalActor.IsOffMap)
				{
					TacticalActor.CameraDirector.RemoveHint(CameraDirectorHint.Die);
				}

				if (DieAbilityDef.MakeBodyInvisible)
				{
					TacticalActor.Animator.gameObject.SetActive(false);
				}

				PostProcessDeath();
				yield break;
			}

			TacticalActor.BodyState.CharacterAddonsManager.SetRagdollMode(CollidersRagdollActivationMode.Ragdoll);

			SetupColliderProxies(true);

			// Only visible upper-body parts get the push, as set out in AddRagdollForce.
			AddRagdollForce(impactForce, TacticalActor.BodyState.GetAllBodyparts());

			if (TacticalActor.TacticalNav.NavObstacle.GetEnabled())
			{
				TimeUnit timePlayedRagdoll = Timing.Now;
				yield return Timing.Call(TacticalActor.TacticalNav.NavObstacleEnable(DieAbilityDef.BodyBlocksNav));

				// Tops the wait up so that 2.5 seconds pass after ragdolling starts, counting the
				// time NavObstacleEnable took. For example, if that took 1 second, 1.5 more
				// seconds are waited.
				float remainingTime = (float)((TimeUnit)2.5f - (Timing.Now - timePlayedRagdoll));
				if (remainingTime > 0f)
				{
					yield return NextUpdate.Seconds(remainingTime);
				}
			}

			ShouldForceViewInWaitingState = false;

			if (!deathReport.SuppressCamera)
			{
				TacticalActor.CameraDirector.RemoveHint(CameraDirectorHint.Die);
			}

			// A further fixed 2.5 seconds let the body settle before ragdoll mode is switched off.
			yield return NextUpdate.Seconds(2.5f);

			TacticalActor.BodyState.CharacterAddonsManager.SetRagdollMode(CollidersRagdollActivationMode.InactiveAll);
			TacticalActor.TacticalPerceptionBase.RefreshCollidersMode();
			// This avoids velocity explosions on the body and legs, by disabling rigidbody dummies after a while.
			SetupColliderProxies(false);

			// Moves the actor to the floor-snapped position of the main rigidbody so the dead
			// actor sits where the body landed.
			RepositionAtChild(mainRigidbody.transform);
			// PostProcessDeath should be after a final positioning of the character
			PostProcessDeath();
		}


		/// <summary>
		/// Turns the actor off: its animators are disabled, equipment is deselected, all statuses
		/// are removed, aiming is off and the ragdoll dummy is disabled. Side animators are also
		/// set to drop their controller state when disabled.
		/// </summary>
		private void DeactivateActor()
		{
			TacticalActor.Animator.enabled = false;
			foreach (Item item in TacticalActor.AddonsManager.RootAddon.OfType<Item>())
			{
				if (item.SideAnimator)
				{
					item.SideAnimator.keepAnimatorControllerStateOnDisable = false;
					item.SideAnimator.enabled = false;
				}
			}
			TacticalActor.Equipments.SetSelectedEquipment(null);
			TacticalActor.Status.UnapplyAllStatuses();
			TacticalActor.AimEnable(false);

			// Disable the dummy rigid body structure on the death.
			TacticalActor.GetComponent<RagdollDummy>()?.SetActive(false);
		}


		/// <summary>
		/// Hides the body when the def or a HideBodyOnDeath tag asks for it, and sets nav mesh
		/// carving from BodyBlocksNav.
		/// </summary>
		public override void PostProcessDeath()
		{
			if (DieAbilityDef.MakeBodyInvisible
				|| TacticalActor.GameTags.FindTagsOfType<HideBodyOnDeathTagDef>().Any())
			{
				TacticalActor.Animator.gameObject.SetActive(false);
			}

			TacticalActor.TacticalNav.SetShouldCarveNavMesh(DieAbilityDef.BodyBlocksNav);
		}


		/// <summary>
		/// Apply impact force to the ragdoll.
		/// </summary>
		/// <param name="impactForce">Impact force</param>
		/// <param name="bodyPartAspects">BodyPartAspect to apply the force</param>
		public static void AddRagdollForce(Vector3 impactForce, IEnumerable<BodyPartAspect> bodyPartAspects)
		{
			// Only visible items in the Upper body-part group are pushed, and every rigidbody on
			// such an item gets the same force vector.
			foreach (BodyPartAspect bodyPart in bodyPartAspects)
			{
				if (bodyPart.OwnerItem.IsVisible
					&& bodyPart.BodyPartAspectDef.Group == BodyPartGroup.Upper)
				{
					Rigidbody[] partRigidbodies = bodyPart.OwnerItem.GetAllComponents<Rigidbody>().ToArray();
					foreach (Rigidbody rigidbody in partRigidbodies)
					{
						rigidbody.AddForce(impactForce);
					}
				}
			}
		}


		private void RepositionAtChild(Transform child)
		{
			Vector3 snappedChildPos = TacticalActor.Map.SnapXYZ(child.position, TacticalActor.TacticalNav.FloorLayers);
			// SetPosition moves the actor by delta, and shifting the child back by delta puts it
			// where it lay before. For example, a delta of (0, 0.2, 0) lifts the actor, and the
			// child is then lowered 0.2 to its earlier world position.
			Vector3 delta = snappedChildPos - TacticalActor.transform.position;
			TacticalActor.SetPosition(snappedChildPos);
			// Cancel out the snapping offset change
			// This is useful for making sure equipment that is targeting collides with something
			child.transform.position -= delta;
		}


		/// <summary>
		/// Gives every child rigidbody, inactive ones included, a CollisionProxy if it lacks one.
		/// Enabling gives all proxies one shared event context, while disabling leaves their old
		/// context in place.
		/// </summary>
		private void SetupColliderProxies(bool enabled)
		{
			TacActorEventContext eventContext = null;
			if (enabled)
			{
				eventContext = new TacActorEventContext(TacticalActor, TacticalActor, TacticalActor.transform, _abilityTarget);
			}

			Rigidbody[] rigidbodies = TacticalActor.GetComponentsInChildren<Rigidbody>(true);
			foreach (Rigidbody body in rigidbodies)
			{
				CollisionProxy proxy = body.GetComponent<CollisionProxy>();
				if (proxy == null)
				{
					proxy = body.gameObject.AddComponent<CollisionProxy>();
				}

				proxy.SetEnabled(enabled);
				if (enabled)
				{
					proxy.SetContext(eventContext);
				}
			}
		}
	}
}
