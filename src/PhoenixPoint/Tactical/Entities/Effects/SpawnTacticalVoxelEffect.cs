/*
 * Turns tactical voxels near an effect's target into the def's voxel type. OnApply skips
 * predictions, asks GetAffectedVoxels for the voxels, retypes each one with the def's spawn delay,
 * and then refreshes the level's voxel matrix. GetAffectedVoxels first picks a candidate set from
 * the source's damage payload: a cone from the shooter, a single voxel for direct-line hits, or
 * otherwise a sphere. It keeps candidates that stand on floor and have no blocking geometry on a
 * line from the origin. The two static casts are shared, and their ray or line is reset on every
 * use.
 */
using Base;
using Base.Core;
using Base.Entities.Effects;
using Base.Levels;
using Base.UI;
using Base.Utils.Maths;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels.Mist;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects
{
	public class SpawnTacticalVoxelEffect : Effect
	{
		/// <summary>
		/// Box of half-size 0.2 with zero distance, so each cast tests overlap with floor at the
		/// ray origin instead of sweeping; one hit is enough.
		/// </summary>
		public static readonly PhysicsCast FloorCast = new PhysicsCast
		{
			LayerMask = (int)UnityLayers.FloorAllMask,
			MaxDistance = 0f,
			SingleResult = true,
			Box = new Box(new AABB(-Vector3.one * 0.2f, Vector3.one * 0.2f), Quaternion.identity)
		};

		/// <summary>
		/// Its line is set per candidate in GetAffectedVoxels, and any blocking hit rejects that
		/// candidate.
		/// </summary>
		public static readonly PhysicsCast ObstacleCast = new PhysicsCast
		{
			LayerMask = (int)UnityLayers.BlockingAll,
			SingleResult = true
		};

		public SpawnTacticalVoxelEffectDef SpawnTacticalVoxelEffectDef => (SpawnTacticalVoxelEffectDef)BaseDef;

		/// <summary>
		/// A positive AreaRadius in the damage parameters overrides the def's Radius; a zero or
		/// missing value falls back to the def.
		/// </summary>
		protected float GetRadius(EffectTarget target)
		{
			DamageEffect.Params param = target.GetParam<DamageEffect.Params>();
			if (param != null && param.AreaRadius > 0f)
			{
				return param.AreaRadius;
			}
			return SpawnTacticalVoxelEffectDef.Radius;
		}

		protected DamagePredictor GetPredictor(EffectTarget target)
		{
			return target.GetParam<DamageEffect.Params>()?.Predictor;
		}

		/// <summary>
		/// Returns null when the source is not a damage dealer, which sends GetAffectedVoxels to
		/// the sphere selection.
		/// </summary>
		protected DamagePayload GetDamagePayload()
		{
			if (!(Source is IDamageDealer))
			{
				return null;
			}
			return ((IDamageDealer)Source)?.GetDamagePayload();
		}

		protected TacticalActor GetSourceTacticalActor()
		{
			TacticalActorBase sourceTacticalActorBase = TacUtil.GetSourceTacticalActorBase(Source);
			if (!(sourceTacticalActorBase is TacticalActor))
			{
				return null;
			}
			return (TacticalActor)sourceTacticalActorBase;
		}

		/// <summary>
		/// The cast assumes the source is an IDamageDealer; the only caller reaches it after a
		/// payload was obtained from the source.
		/// </summary>
		protected Weapon GetSourceWeapon()
		{
			return ((IDamageDealer)Source).TryGetWeapon();
		}

		public override bool IsSimulation(EffectTarget target)
		{
			return GetPredictor(target) != null;
		}

		protected override void OnApply(EffectTarget target)
		{
			// Predictions change no voxels.
			if (IsSimulation(target))
			{
				return;
			}
			foreach (TacticalVoxel affectedVoxel in GetAffectedVoxels(target))
			{
				affectedVoxel.SetVoxelType(SpawnTacticalVoxelEffectDef.TacticalVoxelType, SpawnTacticalVoxelEffectDef.SpawnDelay, 0f);
			}
			// The matrix is refreshed once, after every affected voxel has been set.
			GameUtl.CurrentLevel().GetComponent<TacticalVoxelMatrix>().UpdateVoxelMatrix();
		}

		protected IEnumerable<TacticalVoxel> GetAffectedVoxels(EffectTarget target)
		{
			TacticalVoxelMatrix voxelMatrix = GameUtl.CurrentLevel().GetComponent<TacticalVoxelMatrix>();
			float radius = GetRadius(target);
			IEnumerable<TacticalVoxel> voxels = null;
			DamagePayload damagePayload = GetDamagePayload();
			TacticalActorBase sourceTacticalActorBase = TacUtil.GetSourceTacticalActorBase(Source);
			// Cone delivery covers every voxel inside a cone from the shot origin toward the
			// target, with a length equal to the payload's range.
			if (damagePayload != null && damagePayload.DamageDeliveryType == DamageDeliveryType.Cone)
			{
				Weapon sourceWeapon = GetSourceWeapon();
				// Tactical actors shoot from their perception's shot origin for the weapon; other
				// source actors use their position.
				Vector3 shotOrigin = ((sourceTacticalActorBase is TacticalActor) ? ((TacticalActor)sourceTacticalActorBase).TacticalPerception.GetShotOrigin(sourceWeapon, sourceTacticalActorBase.Pos, new Abilities.TacticalAbilityTarget(target.Position)) : sourceTacticalActorBase.Pos);
				Vector3 direction = (target.Position - shotOrigin).normalized;
				Vector3 coneEnd = shotOrigin + direction * damagePayload.Range;
				Cone coneShape = default(Cone);
				coneShape.Tip = shotOrigin;
				coneShape.Forward = direction;
				// Direction is normalised, so the height equals damagePayload.Range; for example,
				// range 10 gives a cone 10 long however near the target is.
				coneShape.Height = (coneEnd - shotOrigin).magnitude;
				coneShape.Radius = radius;
				Cone cone = coneShape;
				Bounds aabb = cone.GetAABB();
				// The bounding box narrows the voxel query, and the exact cone test then filters
				// it.
				HashSet<TacticalVoxel> coneVoxels = new HashSet<TacticalVoxel>(from v in voxelMatrix.GetVoxels(aabb)
																			where cone.Contains(v.Position)
																			select v);
				// Any other actor with an aim point inside the cone adds the voxel at its
				// position, so partly covered actors are included; the source is skipped.
				using (IEnumerator<TacticalActor> enumerator = voxelMatrix.TacticalLevel.Map.GetActors<TacticalActor>().GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						TacticalActor otherActor = enumerator.Current;
						if (otherActor == sourceTacticalActorBase)
						{
							continue;
						}
						foreach (Transform aimPoint in otherActor.GetAimPoints())
						{
							if (cone.Contains(aimPoint.position))
							{
								TacticalVoxel actorVoxel = voxelMatrix.GetVoxel(otherActor.Pos);
								coneVoxels.Add(actorVoxel);
								break;
							}
						}
					}
				}
				voxels = coneVoxels;
			}
			else if (damagePayload != null && damagePayload.DamageDeliveryType == DamageDeliveryType.DirectLine)
			{
				// Mist on a direct line takes only the voxel at the target point.
				if (SpawnTacticalVoxelEffectDef.TacticalVoxelType == TacticalVoxelType.Mist)
				{
					voxels = Global.AsEnumerable(voxelMatrix.GetVoxel(target.Position));
				}
				else
				{
					TacticalActorBase actor = DamageEffect.GetDamageReceiver(target)?.GetActor();
					if (actor != null)
					{
						// Other types use the target's x and z at the hit actor's foot height, so
						// the voxel sits at the actor's floor level.
						voxels = Global.AsEnumerable(voxelMatrix.GetVoxel(target.Position.SetY(actor.Pos.y)));
					}
					else
					{
						// With no actor, the code falls through to the sphere selection with a
						// radius of one blob height.
						radius = voxelMatrix.BlobHeight;
					}
				}
			}
			// Sphere selection: a cube query and then a squared-distance test with a small
			// tolerance; for example, radius 1.5 gives 2.25, so a voxel 1.5 away is kept.
			if (voxels == null)
			{
				Bounds bounds = default(Bounds);
				bounds.min = new Vector3(target.Position.x - radius, target.Position.y - radius, target.Position.z - radius);
				bounds.max = new Vector3(target.Position.x + radius, target.Position.y + radius, target.Position.z + radius);
				float sqrRadius = radius * radius;
				voxels = from v in voxelMatrix.GetVoxels(bounds)
							 where (target.Position - v.Position).sqrMagnitude <= sqrRadius + 0.00001f
							 select v;
			}
			// Maps each x/z column to the y indices of the candidate voxels that overlap floor.
			Dictionary<Tuple<int, int>, List<int>> floorHeights = new Dictionary<Tuple<int, int>, List<int>>();
			foreach (TacticalVoxel floorVoxel in voxels)
			{
				// Moves the shared floor cast to this voxel before testing it.
				FloorCast.Ray.origin = floorVoxel.Position;
				if (!FloorCast.Cast())
				{
					continue;
				}
				if (floorHeights.ContainsKey(new Tuple<int, int>(floorVoxel.Indices.x, floorVoxel.Indices.z)))
				{
					floorHeights[new Tuple<int, int>(floorVoxel.Indices.x, floorVoxel.Indices.z)].Add(floorVoxel.Indices.y);
					continue;
				}
				List<int> heights = new List<int> { floorVoxel.Indices.y };
				floorHeights.Add(new Tuple<int, int>(floorVoxel.Indices.x, floorVoxel.Indices.z), heights);
			}
			List<TacticalVoxel> result = new List<TacticalVoxel>();
			foreach (TacticalVoxel candidate in voxels)
			{
				// Columns with no floor voxel among the candidates are dropped.
				if (!floorHeights.ContainsKey(new Tuple<int, int>(candidate.Indices.x, candidate.Indices.z)))
				{
					continue;
				}
				// Non-mist types keep only voxels that overlap floor themselves.
				if (SpawnTacticalVoxelEffectDef.TacticalVoxelType != TacticalVoxelType.Mist)
				{
					if (!floorHeights[new Tuple<int, int>(candidate.Indices.x, candidate.Indices.z)].Contains(candidate.Indices.y))
					{
						continue;
					}
				}
				else
				{
					List<int> columnHeights = floorHeights[new Tuple<int, int>(candidate.Indices.x, candidate.Indices.z)];
					bool withinFallHeight = false;
					foreach (int floorHeight in columnHeights)
					{
						// Mist may float up to two indices above a floor voxel in its column; with
						// floor at y 3, heights 3 to 5 pass and 6 does not.
						if (floorHeight + 2 >= candidate.Indices.y && floorHeight <= candidate.Indices.y)
						{
							withinFallHeight = true;
						}
					}
					if (!withinFallHeight)
					{
						continue;
					}
				}
				// Cone lines start at the shooter's vision point; others start 0.3 units above the
				// target point. Both ends are raised by 0.3 units.
				Vector3 start = ((damagePayload != null && damagePayload.DamageDeliveryType == DamageDeliveryType.Cone) ? sourceTacticalActorBase.VisionPoint : (target.Position + Vector3.up * 0.3f));
				Vector3 end = candidate.Position + Vector3.up * 0.3f;
				ObstacleCast.SetLine(start, end);
				// Only voxels with clear line from the start point are kept.
				if (!ObstacleCast.Cast())
				{
					result.Add(candidate);
				}
			}
			return result;
		}
	}
}
