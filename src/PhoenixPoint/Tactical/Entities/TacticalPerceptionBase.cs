/*
 * Gives a tactical actor its physical and visibility queries: how tall it stands, where it sees
 * from, its bounding box, which voxels it touches, and which grid direction to take cover in. It
 * also keeps a reference count of requests to make the actor targetable. Together with the
 * interactable flag, that count decides whether the addons manager's colliders sit in Targeting or
 * InactiveAll mode. OnActorInitialized must run before anything else, because every other member
 * reaches the actor, map and level through TacActorBase. A static console command turns perception
 * debug drawing on or off.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Base;
using Base.Cameras;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Levels;
using Base.UI;
using Base.Utils;
using Base.Utils.Dbg;
using Base.Utils.GameConsole;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.Mist;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace PhoenixPoint.Tactical.Entities
{
	/// <summary>
	/// Fields on TacticalPerceptionBaseDef, such as AlwaysVisible, PermanentReveal, VisionHeight
	/// and MistBlobPerceptionRangeCost, are exposed here as read-only properties, so changing
	/// behaviour means editing the def asset, not this component.
	/// </summary>
	public class TacticalPerceptionBase : PerceptionComponent
	{
		public TacticalPerceptionBaseDef TacticalPerceptionBaseDef { get => this.Def<TacticalPerceptionBaseDef>(); }

		public float MistBlobPerceptionRangeCost { get => TacticalPerceptionBaseDef.MistBlobPerceptionRangeCost; }

		public TacticalActorBase TacActorBase { get; protected set; }

		public TacticalMap TacMap { get => TacActorBase.Map; }

		public bool AlwaysVisible { get => TacticalPerceptionBaseDef.AlwaysVisible; }
		public bool PermanentReveal { get => TacticalPerceptionBaseDef.PermanentReveal; }

		public float VisionHeight { get => TacticalPerceptionBaseDef.VisionHeight; }

		/// <summary>
		/// Counts outstanding requests to keep this actor's colliders targetable;
		/// RequestForceTargetable raises it, ClearForceTargetable lowers it, and
		/// RefreshCollidersMode applies it.
		/// </summary>
		public RefCountedBool ForceTargetable { get; private set; } = new RefCountedBool();

		public bool Interactable { get; protected set; } = true;

		public Vector3 VisionPoint { get => GetVisionPointAt(transform.position); }

		/// <summary>
		/// Top of the local collision capsule: the higher endpoint plus the radius, e.g. p0.y 0.5,
		/// p1.y 1.5, r 0.4 gives 1.9.
		/// </summary>
		public float Height
		{
			get
			{
				Capsule capsule = GetCapsuleLocal();
				return Mathf.Max(capsule.p0.y, capsule.p1.y) + capsule.r;
			}
		}

		public override void OnActorInitialized(ActorComponent actor)
		{
			base.OnActorInitialized(actor);
			// The cast throws if the actor is not a TacticalActorBase, so this component can only
			// sit on tactical actors.
			TacActorBase = (TacticalActorBase)actor;

			ActorLayerMask = UnityLayers.Characters | UnityLayers.CameraCollider;
		}

		public override void OnActorEnteredPlay(ActorComponent actor)
		{
			base.OnActorEnteredPlay(actor);

			// set colliders ragdoll mode inactive by default
			// this is mainly for lootbags that have an actor but no CharacterAnimatorController so it will never remove persistent ragdoll on its own
			if (TacActorBase.AddonsManager != null && TacActorBase.AddonsManager.CollidersRagdollMode != CollidersRagdollActivationMode.Ragdoll)
			{
				TacActorBase.AddonsManager.SetRagdollMode(CollidersRagdollActivationMode.InactiveAll);
			}
		}

		/// <summary>
		/// Returns true only for the first outstanding request, and only when it switched the
		/// colliders from InactiveAll to Targeting; later requests just add to the count.
		/// </summary>
		public bool RequestForceTargetable()
		{
			ForceTargetable.IncRef();

			// More than six stacked requests are logged as an error, but the request still counts.
			if (ForceTargetable.RefCount > 6)
			{
				Debug.LogError($"{name} requests for ForceTargetable are waaay too much {ForceTargetable.RefCount}", this);
			}
			
			if (ForceTargetable.RefCount == 1 && TacActorBase.AddonsManager != null && TacActorBase.AddonsManager.CollidersRagdollMode == CollidersRagdollActivationMode.InactiveAll)
			{
				TacActorBase.AddonsManager.SetRagdollMode(CollidersRagdollActivationMode.Targeting);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Lowering the count does not touch the colliders; RefreshCollidersMode must be called to
		/// switch them back once the count reaches zero.
		/// </summary>
		public void ClearForceTargetable()
		{
			if (ForceTargetable.RefCount == 0)
			{
				Debug.LogError(name + " trying to clear requests for ForceTargetable, but they are 0 already", this);
			}

			ForceTargetable.DecRef();
		}

		/// <summary>
		/// Moves only between Targeting and InactiveAll, so an actor in Ragdoll mode keeps its
		/// ragdoll colliders whatever the count says.
		/// </summary>
		public void RefreshCollidersMode()
		{
			if (TacActorBase.AddonsManager == null)
			{
				return;
			}

			if (ForceTargetable.RefCount == 0 || !Interactable)
			{
				if (TacActorBase.AddonsManager.CollidersRagdollMode == CollidersRagdollActivationMode.Targeting)
				{
					TacActorBase.AddonsManager.SetRagdollMode(CollidersRagdollActivationMode.InactiveAll);
				}
			}
			else if (TacActorBase.AddonsManager.CollidersRagdollMode == CollidersRagdollActivationMode.InactiveAll)
			{
				TacActorBase.AddonsManager.SetRagdollMode(CollidersRagdollActivationMode.Targeting);
			}
		}

		public void SetInteractable(bool interactable)
		{
			Interactable = interactable;

			// A non-interactable actor must not keep targetable colliders, even while requests are
			// outstanding; made interactable again, its outstanding requests apply at once.
			RefreshCollidersMode();

			// The level's situation cache is invalidated so that cached results are rebuilt after
			// interactability changes.
			TacActorBase.TacticalLevel.SituationCache.Invalidate();
		}

		/// <summary>
		/// Raises a grid position by VisionHeight, e.g. a position at y 2 with VisionHeight 1.7
		/// gives an eye point at y 3.7.
		/// </summary>
		public Vector3 GetVisionPointAt(Vector3 gridPos) => gridPos + Vector3.up * VisionHeight;

		public bool HasFloorSupportAt(Vector3 position)
		{
			// The cast starts at half the actor's height, e.g. 0.95 above for a height of 1.9, so
			// a floor directly under the feet is found even on uneven ground.
			CastResult res = TacMap.CastFirstFloorAt(position + Height * 0.5f * Vector3.up, UnityLayers.FloorAllMask);
			if (!res.IsValid)
			{
				return false;
			}

			// Only a floor hit within 0.1 of the given position counts as support; a hit further
			// down means the actor would stand over a drop.
			return Utl.Equals(res.Point, position, 0.1f);
		}

		/// <summary>
		/// Builds a box from the actor's feet up to VisionHeight, using the actor's own position
		/// when none is given.
		/// </summary>
		public Bounds GetBounds(Vector3? pos = null)
		{
			if (!pos.HasValue)
			{
				pos = TacActorBase.Pos;
			}

			// The radius is never below 0.5; with no Navigation the comparison is false, so 0.5 is
			// used, and an agent radius of 0.3 is also raised to 0.5.
			float radius = Navigation?.AgentNavSettings.AgentRadius > 0.5f ? Navigation.AgentNavSettings.AgentRadius : 0.5f;
			float height = VisionHeight;

			var newBounds = new Bounds()
			{
				min = new Vector3(pos.Value.x - radius, pos.Value.y, pos.Value.z - radius),
				max = new Vector3(pos.Value.x + radius, pos.Value.y + height, pos.Value.z + radius)
			};

			return newBounds;
		}

		/// <summary>
		/// Without a list, returns on the first voxel of the given type; with a list, every
		/// matching voxel is appended and the result is whether the list is non-empty, so entries
		/// already in it count too.
		/// </summary>
		public bool IsTouchingVoxel(TacticalVoxelType voxelType, Vector3? pos = null, List<TacticalVoxel> outTouchedVoxels = null)
		{
			Bounds size = GetBounds(pos);
			TacticalVoxel[] voxels = TacActorBase.TacticalLevel.VoxelMatrix.GetVoxels(size).ToArray();

			for (int i = 0; i < voxels.Length; ++i)
			{
				if (voxels[i].GetVoxelType() == voxelType)
				{
					if (outTouchedVoxels == null)
					{
						return true;
					}

					outTouchedVoxels.Add(voxels[i]);
				}
			}

			if (outTouchedVoxels == null)
			{
				return false;
			}

			return outTouchedVoxels.Count > 0;
		}

		/// <summary> Snaps given target direction to nearest vector from TacticalMap.OrthogonalGridDirections. </summary>
		/// <returns> Snapped direction. </returns>
		public Vector3 GetCoverDirection(Vector3 actorPos, Vector3 targetDir)
		{
			float absX = Mathf.Abs(targetDir.x);
			float absZ = Mathf.Abs(targetDir.z);

			// Diagonal
			if (Utl.Equals(absX, absZ, 0.01f))
			{
				// A zero-length direction has no axis to pick, so the first orthogonal direction
				// is returned.
				if (Utl.Equals(absX, 0, 0.00001f))
				{
					return TacticalMap.OrthogonalGridDirections[0];
				}

				var xNormal = new Vector3(Mathf.Sign(targetDir.x), 0, 0);
				CoverInfo xCoverInfo = TacMap.GetCoverInfoInDirection(actorPos, xNormal, Height);

				var zNormal = new Vector3(0, 0, Mathf.Sign(targetDir.z));
				CoverInfo zCoverInfo = TacMap.GetCoverInfoInDirection(actorPos, zNormal, Height);

				// Relies on CoverType being ordered so that a higher value means more cover.
				if (xCoverInfo.CoverType > zCoverInfo.CoverType)
				{
					return xNormal;
				}
				else if (xCoverInfo.CoverType < zCoverInfo.CoverType)
				{
					return zNormal;
				}
				else if (xCoverInfo.CoverType != CoverType.None)
				{
					return xNormal;
				}
				else
				{
					return zNormal;
				}
			}

			return TacticalMap.SnapToDirection(targetDir, TacticalMap.OrthogonalGridDirections);
		}

		[ConsoleCommand(Command = "debug_perception", Description = "[bool] enable/disable perception debug draws")]
		public static void DebugDrawAI(IConsole console, params string[] parameters)
		{
			// With no argument the current state is printed; "true"/"false" or any integer (0
			// means off) sets it, and anything else is ignored.
			if (parameters.Length == 0)
			{
				console.WriteLine(CtxPerception.DrawSelf.ToString());
				return;
			}

			if (bool.TryParse(parameters[0], out bool result))
			{
				CtxPerception.DrawSelf = result;
			}
			else if (int.TryParse(parameters[0], out int result2))
			{
				CtxPerception.DrawSelf = result2 != 0;
			}
		}

		/// <summary>
		/// Debug context whose DrawSelf flag gates perception debug drawing; it is child of the
		/// actor context.
		/// </summary>
		public static DbgContext CtxPerception = new DbgContext(ActorComponent.CtxActor, "ActorPerception", DbgContextOption.AutoRelease);
	}
}
