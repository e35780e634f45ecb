/*
 * Helpers for tactical code that trace effects, statuses, projectiles, items, abilities and
 * equipment back to their source, owning actor or faction by following one link per step until a
 * wanted type is found or the chain ends in null. It also builds effect targets, derives actor
 * stats from body part and passive ability definitions, and finds actors and damage receivers from
 * transforms. The marker methods gather ground markers from the selected character's abilities,
 * limited to moves in action range, and publish them to one marker group.
 */
using System.Collections.Generic;
using System.Linq;
using Base;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;
using System;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Effects;
using Base.Entities.Statuses;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.View;
using PhoenixPoint.Tactical.View.ViewStates;

namespace PhoenixPoint.Tactical
{
	public static class TacticalConstants
	{
		/// <summary>
		/// A static, mutable switch shared by every caller, starting as true.
		/// </summary>
		public static bool BattleGridSnap = true;
	}

	public static class TacUtil
	{
		/// <summary>
		/// Checks for T before following any link, so an object that already is a T is returned as
		/// is. Branches are tested in order, and an object matching several types follows only the
		/// first. Any type not listed ends the walk with null.
		/// </summary>
		public static T GetSourceOfType<T>(this object obj) where T : class
		{

			while (obj != null)
			{
				if (obj is T)
				{
					return (T)obj;
				}

				if (obj is Effect)
				{
					obj = ((Effect)obj).Source;
				}
				else if (obj is Status)
				{
					obj = ((Status)obj).Source;
				}
				else if (obj is Projectile)
				{
					obj = ((Projectile)obj).Weapon;
				}
				else if (obj is ProjectileLogic)
				{
					obj = ((ProjectileLogic)obj).Weapon;
				}
				else if (obj is TacticalItem)
				{
					obj = ((TacticalItem)obj).Source;
				}
				else if (obj is TacticalItemAspectBase)
				{
					// Item aspects have no Source of their own, so the walk continues from the
					// owning item.
					obj = ((TacticalItemAspectBase)obj).OwnerItem;
				}
				else if (obj is TacticalAbility)
				{
					obj = ((TacticalAbility)obj).Source;
				}
				else if (obj is EquipmentComponent)
				{
					obj = ((EquipmentComponent)obj).Actor;
				}
				else
				{
					obj = null;
				}
			}

			return null;
		}

		/// <summary>
		/// Looks one level only: a Defineable gives its BaseDef, a BaseDef gives itself, and
		/// anything else gives null.
		/// </summary>
		public static BaseDef GetSourceBaseDef(this object obj)
		{
			if (obj is Defineable)
			{
				return ((Defineable)obj).BaseDef;
			}
			
			if (obj is BaseDef)
			{
				return (BaseDef)obj;
			}

			return null;
		}

		/// <summary>
		/// Follows links to the owning actor rather than to the source. Effects and non-tactical
		/// statuses are not listed, so they end the walk with null. Item aspects go through their
		/// owner item's actor.
		/// </summary>
		public static TacticalActorBase GetSourceTacticalActorBase(this object obj)
		{
			while (obj != null)
			{
				if (obj is TacticalActorBase)
				{
					return (TacticalActorBase)obj;
				}

				if (obj is TacStatus)
				{
					obj = ((TacStatus)obj).TacticalActorBase;
				}
				else if (obj is Projectile)
				{
					obj = ((Projectile)obj).TacticalActor;
				}
				else if (obj is ProjectileLogic)
				{
					obj = ((ProjectileLogic)obj).TacticalActor;
				}
				else if (obj is TacticalItem)
				{
					obj = ((TacticalItem)obj).TacticalActorBase;
				}
				else if (obj is TacticalItemAspectBase)
				{
					obj = ((TacticalItemAspectBase)obj).OwnerItem.TacticalActorBase;
				}
				else if (obj is TacticalAbility)
				{
					obj = ((TacticalAbility)obj).TacticalActorBase;
				}
				else if (obj is EquipmentComponent)
				{
					obj = ((EquipmentComponent)obj).TacticalActor;
				}
				else
				{
					obj = null;
				}
			}

			return null;
		}

		/// <summary>
		/// A GameObject resolves to the first TacticalActorBase on it or in its children, then that
		/// actor's faction. Faction defs and factions are looked up through the
		/// TacticalLevelController under the game object.
		/// </summary>
		public static TacticalFaction GetTacticalFaction(object obj)
		{
			while (obj != null)
			{
				if (obj is TacticalFaction)
				{
					return (TacticalFaction)obj;
				}

				if (obj is TacticalActorBase)
				{
					obj = ((TacticalActorBase)obj).TacticalFaction;
				}
				else if (obj is GameObject)
				{
					obj = ((GameObject)obj).GetComponentInChildren<TacticalActorBase>();
				}
				else if (obj is PPFactionDef)
				{
					obj = GameUtl.Game().GetComponentInChildren<TacticalLevelController>().GetTacticalFaction((PPFactionDef)obj);
				}
				else if (obj is PPFaction)
				{
					obj = GameUtl.Game().GetComponentInChildren<TacticalLevelController>().GetTacticalFaction((PPFaction)obj);
				}
				else
				{
					obj = null;
				}
			}

			return null;
		}

		/// <summary>
		/// True only when the target carries DamageEffect.Params with a Predictor set; missing
		/// params give false.
		/// </summary>
		public static bool IsSimulation(this EffectTarget target)
		{
			DamageEffect.Params @param = target.GetParam<DamageEffect.Params>();
			return @param?.Predictor != null;
		}

		public static EffectTarget GetActorEffectTarget(this TacticalActorBase actor, object param = null)
		{
			EffectTarget target = new EffectTarget();

			target.Object = actor.gameObject;
			target.Position = actor.Pos;
			target.Rotation = actor.Rot;
			target.Param = param;

			return target;
		}

		/// <summary>
		/// Merges modifications by stat name into one BaseStat per name, in first-seen order. Two
		/// body parts that both modify Endurance yield a single Endurance stat holding both
		/// modifications.
		/// </summary>
		public static IEnumerable<BaseStat> GetAllBaseStatModificationValues(IEnumerable<BodyPartAspectDef> bodyPartDefs)
		{
			List<BaseStat> stats = new List<BaseStat>();

			foreach (BodyPartAspectDef bodyPartDef in bodyPartDefs)
			{
				foreach (var bodyPartMod in bodyPartDef.GetBaseStatModifications())
				{
					var stat = stats.FirstOrDefault(s => s.Name == bodyPartMod.StatName);
					if (stat == null)
					{
						stat = new BaseStat() { Name = bodyPartMod.StatName };
						stats.Add(stat);
					}

					stat.AddStatModification(bodyPartMod);
				}
			}

			return stats;
		}

		public static IEnumerable<StatModification> GetPassiveStatModifications(IEnumerable<PassiveModifierAbilityDef> passiveModifierAbilityDefs)
		{
			List<StatModification> stats = new List<StatModification>();

			foreach (PassiveModifierAbilityDef abilityDef in passiveModifierAbilityDefs)
			{
				// Each modification is resolved against the ability def that owns it.
				stats.AddRange(abilityDef.StatModifications.Select(mod => mod.GetStatModification(abilityDef)));
			}

			return stats;
		}

		/// <summary>
		/// Calculates actor stats based on bod parts.
		/// </summary>
		/// <param name="bodyPartDefs">Actor bodyparts.</param>
		/// <param name="passiveModifierAbilityDefs">Passive abilities that modifiy stats.</param>
		/// <param name="actorToughness">Actor Toughness</param>
		/// <returns>Actor stats.</returns>
		public static IEnumerable<BaseStat> CalculateStats(IEnumerable<BodyPartAspectDef> bodyPartDefs, IEnumerable<PassiveModifierAbilityDef> passiveModifierAbilityDefs, float actorToughness = 0.0f)
		{
			List<BaseStat> stats = GetAllBaseStatModificationValues(bodyPartDefs).ToList();

			var enduranceStat = stats.FirstOrDefault(s => s.Name == StatModificationTarget.Endurance.ToString());

			StatusStat carryWeight = new StatusStat() {Name = StatModificationTarget.CarryWeight.ToString()};

			StatusStat health = new StatusStat() { Name = StatModificationTarget.Health.ToString() };
			health.SetMin(0);
			// Health max is toughness plus endurance: with endurance 10 and toughness 5, health
			// starts full at 15.
			health.SetMax(actorToughness + (float)enduranceStat, true);
			health.SetToMax();
			stats.Add(health);

			carryWeight.SetMin(0);
			// Carry weight max is twice endurance, so endurance 10 gives 20.
			carryWeight.SetMax((float)enduranceStat * 2);
			carryWeight.SetToMax();
			stats.Add(carryWeight);

			List<StatModification> mods = GetPassiveStatModifications(passiveModifierAbilityDefs).ToList();
			foreach (StatModification statMod in mods)
			{
				bool added = false;
				var stat = stats.FirstOrDefault(s => s.Name == statMod.StatName);

				// When the lookup result counts as default, a new BaseStat is created and appended
				// only after the modification is added.
				if (stat.IsDefaultValue())
				{
					stat = new BaseStat() { Name = statMod.StatName };
					added = true;
				}
				stat.AddStatModification(statMod);
				// For modifications other than Add and Multiply, the stat is treated as a
				// StatusStat and set to its max, so its current value follows the new maximum.
				if (statMod.Modification != StatModificationType.Add && statMod.Modification != StatModificationType.Multiply)
				{
					((StatusStat)stat).SetToMax();
				}

				if (added)
				{
					stats.Add(stat);
				}
			}

			return stats;
		}


		/// <summary>
		/// Calculates actor stats based on bod parts.
		/// </summary>
		/// <param name="bodyPartDefs">Actor bodyparts.</param>
		/// <param name="passiveModifierAbilityDefs">Passive abilities that modifiy stats.</param>
		/// <param name="actorToughness">Actor Toughness</param>
		/// <returns>Actor stat data.</returns>
		public static IEnumerable<TacStatData> CalculateTacStatData(IEnumerable<BodyPartAspectDef> bodyPartDefs, IEnumerable<PassiveModifierAbilityDef> passiveModifierAbilityDefs, float actorToughness = 0.0f)
		{
			// CalculateStats builds its list at once, but the Select runs lazily, so each
			// enumeration creates new TacStatData objects.
			return TacUtil.CalculateStats(bodyPartDefs, passiveModifierAbilityDefs, actorToughness).Select(s => new TacStatData() { Name = s.Name, Value = (float)s.Value });
		}


		public static IDamageReceiver GetDamageReceiverFromTransform(Transform tx)
		{
			// Searches the transform and then its ancestors.
			return tx.GetComponentInParent<IDamageReceiver>();
		}


		public static TActor GetActorFromTransform<TActor>(this Transform tx) where TActor : TacticalActorBase
		{
			var dmg = UnityUtil.GetComponentInParent<IDamageReceiver>(tx, AddonPhysicsCrashHackFix.HierarchyCouldBeDisabled);
			if (dmg != null)
			{
				// The receiver may itself be the wanted actor; otherwise it is asked for its
				// actor.
				if (dmg is TActor asActor)
					return asActor;
				var actor = dmg.GetActor() as TActor;
				// The Unity object check also treats a destroyed actor as missing, so null is
				// returned.
				if (actor)
					return actor;
			}

			return null;
		}

		private static void UpdateActionMarkersForAbilities(
			IEnumerable<TacticalAbility> abilities,
			IEnumerable<MoveAbilityTargetData> validMoves,
			TacticalViewContext context,
			GroundMarkerGroup groundMarkerGroup,
			LayerMask floorLayers)
		{
			List<GroundMarker> newMarkers = new List<GroundMarker>();
			// This set is shared by every ability in the loop, so each ability sees positions
			// already used by earlier ones.
			var usedPositions = new HashSet<Vector3>(Vector3EqualityComparer.Default);

			foreach (TacticalAbility ability in abilities)
			{
				// Each ability gets only the moves that put its actor in its action range; with no
				// move data, null is passed.
				ability.SceneViewElement.GetPositionMarkers((validMoves == null
					? null
					: validMoves.Where(move => move.IsActorInActionRange(ability.TacticalActor, ability))),
					newMarkers,
					usedPositions);
			}

			context.View.Markers.SetGroundMarkers(groundMarkerGroup, newMarkers);

			foreach (GroundMarker marker in newMarkers)
			{
				// Markers are tilted after they are handed to the group, so the tilt acts on the
				// published markers.
				UI.Utils.TiltForTerrain(context, marker, floorLayers);
			}

			// Markers are judged against a height 2.4 above the camera target: a target at y 10
			// gives a threshold of 12.4.
			float markerYThreshold = context.View.CameraDirector.Manager.FinalTarget.y + 2.4f;
			context.View.Markers.UpdateGroundMarkersVisibility(groundMarkerGroup, markerYThreshold);
		}

		public static void UpdateActionMarkers(
			TacticalActor selectedCharacter,
			TacticalViewContext context)
		{
			MoveAbility moveAbility = selectedCharacter.GetAbility<MoveAbility>();

			// No move data when the character lacks a move ability or it is disabled.
			IEnumerable<MoveAbilityTargetData> moveTargets = ((moveAbility == null) || !moveAbility.IsEnabled())
						? null
						: moveAbility.GetTargetsData();

			UpdateActionMarkersForAbilities(
				selectedCharacter.GetAbilities<TacticalAbility>().Where(x => x.SceneViewElement.Def != null && !x.SceneViewElement.Def.DisplayOnlyOnHoverAndSelection),
				moveTargets,
				context,
				GroundMarkerGroup.Action,
				selectedCharacter.TacticalNav.FloorLayers);
		}

		public static void UpdateHoveredAbilityActionMarkers(
			TacticalActor selectedCharacter,
			TacticalViewContext context,
			TacticalAbility hoveredOrSelectedAbility)
		{
			MoveAbility moveAbility = selectedCharacter.GetAbility<MoveAbility>();

			IEnumerable<MoveAbilityTargetData> moveTargets = ((moveAbility == null) || !moveAbility.IsEnabled())
						? null
						: moveAbility.GetTargetsData();

			List<TacticalAbility> abilities = new List<TacticalAbility>();

			// Only a hover-only ability is listed; otherwise the list stays empty, so the hovered
			// group gets no markers.
			if (hoveredOrSelectedAbility != null && hoveredOrSelectedAbility.SceneViewElement.Def != null && hoveredOrSelectedAbility.SceneViewElement.Def.DisplayOnlyOnHoverAndSelection)
			{
				abilities.Add(hoveredOrSelectedAbility);
			}

			UpdateActionMarkersForAbilities(
				abilities,
				moveTargets,
				context,
				GroundMarkerGroup.HoveredAbilityAction,
				selectedCharacter.TacticalNav.FloorLayers);
		}
	}
}
