/*
 * Describes what an ability is aimed at: an actor, game object, item, container or bare position,
 * plus shot, cover and cone data. Unset positions are NaN vectors, unset directions are zero
 * vectors, and an unset cone is the default Cone. GetWorkingPosition and GetActorPosition resolve
 * a usable point by falling back through these fields. Equals, GetHashCode and CopyFrom cover the
 * fields field by field. ToEffectTarget converts the target into an EffectTarget for effects.
 */
using Base.Entities.Abilities;
using Base.Entities.Effects;
using Base.Entities.Statuses;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using PhoenixPoint.Tactical.Entities.Equipments;
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	public class TacticalAbilityTarget
	{
		/// <summary>
		/// NaN never equals itself, so unset positions are detected with IsNaN rather than ==.
		/// </summary>
		private static readonly Vector3 InvalidPosition = new Vector3(float.NaN, float.NaN, float.NaN);

		/// <summary>
		/// A zero vector marks a direction as unset. Equals compares directions with tolerance and
		/// has no NaN special case.
		/// </summary>
		private static readonly Vector3 InvalidDirection = Vector3.zero;

		/// <summary>
		/// GetWorkingPosition and ToString compare against this default to tell whether a cone was
		/// given.
		/// </summary>
		private static readonly Cone InvalidCone = default(Cone);

		public TacticalActorBase Actor;

		public TacticalActorBase ShootTargetActor;

		public GameObject GameObject;

		public Vector3 ActorGridPosition = InvalidPosition;

		public Vector3 PositionToApply = InvalidPosition;

		public Vector3 ShootFromPos = InvalidPosition;

		public Vector3 CoverDirection = InvalidDirection;

		public Vector3 Direction = InvalidDirection;

		public Cone Cone = InvalidCone;

		public AttackType AttackType;

		public TacticalItem TacticalItem;

		public Equipment Equipment;

		public IDamageReceiver DamageReceiver;

		public ItemContainer ItemContainer;

		public InventoryComponent InventoryComponent;

		public List<TacticalAbilityTarget> MultiAbilityTargets;

		public TacticalAbility FollowupAbility;

		public TacticalAbilityTarget FollowupAbilityTarget;

		public bool HasPositionToApply => !PositionToApply.IsNaN();

		public TacticalAbilityTarget()
		{
		}

		/// <summary>
		/// Vector3 is a struct, so ActorGridPosition keeps the actor's position at construction and
		/// does not follow later moves.
		/// </summary>
		public TacticalAbilityTarget(TacticalActorBase actor, AttackType attackType = AttackType.Regular)
		{
			Actor = actor;
			GameObject = actor.gameObject;
			ActorGridPosition = actor.Pos;
			AttackType = attackType;
		}

		public TacticalAbilityTarget(TacticalActorBase actor, Vector3 positionToApply, AttackType attackType = AttackType.Regular)
		{
			Actor = actor;
			GameObject = actor.gameObject;
			ActorGridPosition = actor.Pos;
			PositionToApply = positionToApply;
			AttackType = attackType;
		}

		/// <summary>
		/// The transform position is read once here and is not refreshed.
		/// </summary>
		public TacticalAbilityTarget(GameObject gameObject)
		{
			GameObject = gameObject;
			PositionToApply = GameObject.transform.position;
		}

		public TacticalAbilityTarget(GameObject gameObject, Vector3 positionToApply)
		{
			GameObject = gameObject;
			PositionToApply = positionToApply;
		}

		public TacticalAbilityTarget(Vector3 pos)
		{
			PositionToApply = pos;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is TacticalAbilityTarget other))
			{
				return false;
			}
			return Equals(other);
		}

		/// <summary>
		/// Positions that are both NaN count as equal, since NaN comparisons fail; other vectors
		/// match within 1e-5. The two-argument Equals calls resolve to object.Equals, so
		/// MultiAbilityTargets compares by list reference and FollowupAbilityTarget recurses into
		/// this method.
		/// </summary>
		protected bool Equals(TacticalAbilityTarget other)
		{
			if (Equals(Actor, other.Actor) && Equals(ShootTargetActor, other.ShootTargetActor) && Equals(GameObject, other.GameObject) && ((PositionToApply.IsNaN() && other.PositionToApply.IsNaN()) || PositionToApply.Equals(other.PositionToApply, 1E-05f)) && ((ActorGridPosition.IsNaN() && other.ActorGridPosition.IsNaN()) || ActorGridPosition.Equals(other.ActorGridPosition, 1E-05f)) && ((ShootFromPos.IsNaN() && other.ShootFromPos.IsNaN()) || ShootFromPos.Equals(other.ShootFromPos, 1E-05f)) && CoverDirection.Equals(other.CoverDirection, 1E-05f) && Direction.Equals(other.Direction, 1E-05f) && Equals(Cone, other.Cone) && AttackType == other.AttackType && Equals(TacticalItem, other.TacticalItem) && Equals(Equipment, other.Equipment) && Equals(DamageReceiver, other.DamageReceiver) && Equals(ItemContainer, other.ItemContainer) && Equals(InventoryComponent, other.InventoryComponent) && Equals(MultiAbilityTargets, other.MultiAbilityTargets) && Equals(FollowupAbility, other.FollowupAbility))
			{
				return Equals(FollowupAbilityTarget, other.FollowupAbilityTarget);
			}
			return false;
		}

		/// <summary>
		/// Fields are folded in with multiply-by-397 then XOR; null references contribute 0 and the
		/// list is hashed by reference.
		/// </summary>
		public override int GetHashCode()
		{
			int hashCode = (Actor != null) ? Actor.GetHashCode() : 0;
			hashCode = (hashCode * 397) ^ ((ShootTargetActor != null) ? ShootTargetActor.GetHashCode() : 0);
			hashCode = (hashCode * 397) ^ ((GameObject != null) ? GameObject.GetHashCode() : 0);
			hashCode = (hashCode * 397) ^ ActorGridPosition.GetHashCode();
			hashCode = (hashCode * 397) ^ PositionToApply.GetHashCode();
			hashCode = (hashCode * 397) ^ ShootFromPos.GetHashCode();
			hashCode = (hashCode * 397) ^ CoverDirection.GetHashCode();
			hashCode = (hashCode * 397) ^ Direction.GetHashCode();
			hashCode = (hashCode * 397) ^ Cone.GetHashCode();
			hashCode = (hashCode * 397) ^ (int)AttackType;
			hashCode = (hashCode * 397) ^ ((TacticalItem != null) ? TacticalItem.GetHashCode() : 0);
			hashCode = (hashCode * 397) ^ ((Equipment != null) ? Equipment.GetHashCode() : 0);
			hashCode = (hashCode * 397) ^ ((DamageReceiver != null) ? DamageReceiver.GetHashCode() : 0);
			hashCode = (hashCode * 397) ^ ((ItemContainer != null) ? ItemContainer.GetHashCode() : 0);
			hashCode = (hashCode * 397) ^ ((InventoryComponent != null) ? InventoryComponent.GetHashCode() : 0);
			hashCode = (hashCode * 397) ^ ((MultiAbilityTargets != null) ? MultiAbilityTargets.GetHashCode() : 0);
			hashCode = (hashCode * 397) ^ ((FollowupAbility != null) ? FollowupAbility.GetHashCode() : 0);
			hashCode = (hashCode * 397) ^ ((FollowupAbilityTarget != null) ? FollowupAbilityTarget.GetHashCode() : 0);
			return hashCode;
		}

		public static void ResetPosition(ref Vector3 pos)
		{
			pos = InvalidPosition;
		}

		public TacticalAbilityTarget(TacticalAbilityTarget other)
		{
			CopyFrom(other);
		}

		/// <summary>
		/// Lists and references are shared, not duplicated. FollowupAbility and
		/// FollowupAbilityTarget are left unchanged, so the copy constructor leaves them null.
		/// </summary>
		public void CopyFrom(TacticalAbilityTarget other)
		{
			Actor = other.Actor;
			ShootTargetActor = other.ShootTargetActor;
			GameObject = other.GameObject;
			ActorGridPosition = other.ActorGridPosition;
			PositionToApply = other.PositionToApply;
			ShootFromPos = other.ShootFromPos;
			CoverDirection = other.CoverDirection;
			Direction = other.Direction;
			Cone = other.Cone;
			AttackType = other.AttackType;
			TacticalItem = other.TacticalItem;
			Equipment = other.Equipment;
			DamageReceiver = other.DamageReceiver;
			ItemContainer = other.ItemContainer;
			InventoryComponent = other.InventoryComponent;
			MultiAbilityTargets = other.MultiAbilityTargets;
		}

		/// <summary>
		/// Precedence is Actor, then the DamageReceiver's actor, then ShootTargetActor. The ??
		/// operator tests plain reference null, so a destroyed Unity object still wins here, unlike
		/// the bool checks used elsewhere.
		/// </summary>
		public TacticalActorBase GetTargetActor()
		{
			return Actor ?? DamageReceiver?.GetActor() ?? ShootTargetActor;
		}

		/// <summary>
		/// A set grid position or any target actor selects the actor position; otherwise the
		/// working-position chain is used.
		/// </summary>
		public Vector3 GetActorOrWorkingPosition()
		{
			if (!ActorGridPosition.IsNaN() || (bool)GetTargetActor())
			{
				return GetActorPosition();
			}
			return GetWorkingPosition();
		}

		/// <summary>
		/// Fallback order: PositionToApply, DamageReceiver aim point, visible TacticalItem aim
		/// point, visible Equipment aim point, GameObject transform, ActorGridPosition, target
		/// actor aim point, inventory actor position, container position, then cone tip. The actor
		/// constructors also set GameObject, so such targets resolve to the transform position
		/// before ActorGridPosition is reached. For example, with no PositionToApply or
		/// DamageReceiver, a hidden TacticalItem and a visible Equipment, the Equipment aim point
		/// is returned.
		/// </summary>
		public Vector3 GetWorkingPosition()
		{
			Vector3? workingPosition;
			if (PositionToApply.IsNaN())
			{
				workingPosition = DamageReceiver?.GetAimPoint().position;
				if (!workingPosition.HasValue)
				{
					workingPosition = ((TacticalItem == null || !TacticalItem.IsVisible) ? null : new Vector3?(TacticalItem.GetAimPoint().position));
					if (!workingPosition.HasValue)
					{
						workingPosition = ((Equipment == null || !Equipment.IsVisible) ? null : new Vector3?(Equipment.GetAimPoint().position));
						if (!workingPosition.HasValue)
						{
							workingPosition = (GameObject ? new Vector3?(GameObject.transform.position) : null);
							if (!workingPosition.HasValue)
							{
								workingPosition = (ActorGridPosition.IsNaN() ? null : new Vector3?(ActorGridPosition));
								if (!workingPosition.HasValue)
								{
									TacticalActorBase targetActor = GetTargetActor();
									// The cast to object forces a plain reference check, bypassing
									// Unity's overloaded == on the actor.
									if ((object)targetActor == null)
									{
										// InventoryComponent and ItemContainer are only tried when
										// there is no target actor.
										workingPosition = ((!InventoryComponent) ? null : new Vector3?(InventoryComponent.Actor.Pos));
										if (!workingPosition.HasValue)
										{
											workingPosition = (ItemContainer ? new Vector3?(ItemContainer.Pos) : null);
										}
									}
									else
									{
										workingPosition = targetActor.GetAimPoint().position;
									}
								}
							}
						}
					}
				}
			}
			else
			{
				workingPosition = PositionToApply;
			}
			if (workingPosition.HasValue)
			{
				return workingPosition.Value;
			}
			// The cone tip is used only when every other source is missing. Failing that, an error
			// is logged and a NaN position is returned.
			if (!Cone.Equals(InvalidCone))
			{
				return Cone.Tip;
			}
			Debug.LogError(string.Format("Trying to get working position from TacticalAbilityTarget that has no valid one set: {0}", this));
			return InvalidPosition;
		}

		/// <summary>
		/// Unlike GetWorkingPosition, this ignores PositionToApply and uses the grid position or
		/// the target actor's Pos.
		/// </summary>
		public Vector3 GetActorPosition()
		{
			if (!ActorGridPosition.IsNaN())
			{
				return ActorGridPosition;
			}
			if ((bool)GetTargetActor())
			{
				return GetTargetActor().Pos;
			}
			Debug.LogError(string.Format("Trying to get actor position from TacticalAbilityTarget that has no actor: {0}", this));
			return InvalidPosition;
		}

		/// <summary>
		/// The first set field in this order picks the text: item, equipment, container, inventory,
		/// actor, PositionToApply, grid position, cone.
		/// </summary>
		public override string ToString()
		{
			if (TacticalItem != null)
			{
				return $"AbilityTarget: {TacticalItem}";
			}
			if (Equipment != null)
			{
				return $"AbilityTarget: {Equipment}";
			}
			if ((bool)ItemContainer)
			{
				return $"AbilityTarget: {ItemContainer}";
			}
			if ((bool)InventoryComponent)
			{
				return $"AbilityTarget: {InventoryComponent}";
			}
			if ((bool)Actor)
			{
				return $"AbilityTarget: {Actor}";
			}
			if (!PositionToApply.IsNaN())
			{
				return "AbilityTarget: " + PositionToApply.ToString();
			}
			if (!ActorGridPosition.IsNaN())
			{
				return "AbilityTarget: " + ActorGridPosition.ToString();
			}
			if (!Cone.Equals(InvalidCone))
			{
				return Cone.ToString();
			}
			return base.ToString();
		}

		/// <summary>
		/// Each later step overwrites Position. For an actor built by the actor constructor,
		/// Position first becomes Actor.Pos and then the GameObject transform position. A set
		/// PositionToApply always wins at the end. Param falls back to this target when no param is
		/// given.
		/// </summary>
		public EffectTarget ToEffectTarget(object param = null)
		{
			EffectTarget result = default(EffectTarget);
			if ((bool)Actor)
			{
				result.Object = Actor;
				result.Position = (PositionToApply.IsNaN() ? Actor.Pos : PositionToApply);
			}
			else if (DamageReceiver != null)
			{
				result.Object = DamageReceiver;
				result.Position = (PositionToApply.IsNaN() ? DamageReceiver.GetAimPoint().position : PositionToApply);
			}
			if ((bool)GameObject)
			{
				result.GameObject = GameObject;
				result.Position = (PositionToApply.IsNaN() ? GameObject.transform.position : PositionToApply);
			}
			if (!PositionToApply.IsNaN())
			{
				result.Position = PositionToApply;
			}
			result.Param = param ?? this;
			return result;
		}
	}
}
