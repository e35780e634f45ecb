/*
 * Animates a Yuggoth actor's ring of shields and its queens wall, and asks the tactical map to
 * update wherever they stop. InitShields computes a raised and a lowered end pose for each shield
 * and puts one shield, the actor's LoweredShield, into its lowered pose; it must run before any
 * shield coroutine, since those read _shieldLerps. At turn start, if the actor was hurt or the
 * console override is set, a swap coroutine raises the lowered shield and lowers a different one.
 * Each movement coroutine holds a reference on AnyTerrainMovingInYuggothMission while it animates
 * and requests a map update over the moved colliders when it finishes. LowerQueensWall lowers the
 * wall at most once, and OnSomeoneDied calls it when no living queen-tagged actor remains.
 */
using System;
using System.Collections.Generic;
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Serialization.General;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Eventus.Contexts;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	public class YuggothShieldsAbility : TacticalHurtReactionAbility
	{
		/// <summary>
		/// Holds the two end poses of one moving piece; every method interpolates from a start pose
		/// the caller supplies, so an animation begins from wherever the piece currently is.
		/// </summary>
		private class Lerper
		{
			public Vector3 RaisedPos;

			public Vector3 LowerdPos;

			public Quaternion RaisedRot;

			public Quaternion LowerdRot;

			public Vector3 LerpRaise(Vector3 initPos, float t)
			{
				return Vector3.Lerp(initPos, RaisedPos, t);
			}

			public Vector3 LerpLower(Vector3 initPos, float t)
			{
				return Vector3.Lerp(initPos, LowerdPos, t);
			}

			public void LerpRaiseRot(Vector3 initPos, Quaternion initRot, float t, out Vector3 pos, out Quaternion rot)
			{
				pos = Vector3.Lerp(initPos, RaisedPos, t);
				rot = Quaternion.Lerp(initRot, RaisedRot, t);
			}

			public void LerpLowerRot(Vector3 initPos, Quaternion initRot, float t, out Vector3 pos, out Quaternion rot)
			{
				pos = Vector3.Lerp(initPos, LowerdPos, t);
				rot = Quaternion.Lerp(initRot, LowerdRot, t);
			}
		}

		/// <summary>
		/// Any value above zero makes StartTurn act even when the actor was not hurt; values other
		/// than 2 and 3 fall through to the normal swap.
		/// </summary>
		[ConsoleVariable(Alias = "yuggoth_shield_always_swap", Description = "Always play the shield swap on turn start, no mater if hit. 1: swap, 2: lower all shields, 3: lower the Queens Wall")]
		public static int AlwaysSwap = 0;

		/// <summary>
		/// 0 moves shields by translation only; any other value also interpolates rotation, using
		/// poses from RotateAroundParent.
		/// </summary>
		[ConsoleVariable(Alias = "yuggoth_shield_animation_type", Description = "Animation type. 0: translate, 1: rotate.")]
		public static int AnimationType = 1;

		/// <summary>
		/// Multiplies frame time in the animation loops, so a full move takes about 1 / 1.5 ≈ 0.67
		/// seconds.
		/// </summary>
		private const float SwapSpeed = 1.5f;

		private const float MoveAllSpeed = 1.5f;

		/// <summary>
		/// One Lerper per shield, indexed like _actor.Shields; stays null until InitShields runs.
		/// </summary>
		private Lerper[] _shieldLerps;

		/// <summary>
		/// Stays null until InitQueensWall finds a wall on the actor.
		/// </summary>
		private Lerper _queensWallLerp;

		private TacticalActorYuggoth _actor => base.Actor as TacticalActorYuggoth;

		public YuggothShieldsAbilityDef YuggothShieldsAbilityDef => (YuggothShieldsAbilityDef)base.BaseDef;

		/// <summary>
		/// Gathers every collider under every shield; hasNavBlockers is set when any of them sits
		/// on a layer inside the FloorWallsAll mask, tested by shifting 1 left by the layer number.
		/// </summary>
		private Collider[] GetShieldColliders(out bool hasNavBlockers)
		{
			hasNavBlockers = false;
			List<Collider> colliders = new List<Collider>();
			GameObject[] shields = _actor.Shields;
			foreach (GameObject shieldObject in shields)
			{
				colliders.AddRange(shieldObject.GetComponentsInChildren<Collider>());
			}
			foreach (Collider shieldCollider in colliders)
			{
				if (((uint)UnityLayers.FloorWallsAll & (uint)(1 << shieldCollider.gameObject.layer)) != 0)
				{
					hasNavBlockers = true;
				}
			}
			return colliders.ToArray();
		}

		/// <summary>
		/// Requests a single map update covering the combined bounds of all given colliders;
		/// nothing is requested when GetBoundsOfColliders reports failure.
		/// </summary>
		private void UpdateMap(Collider[] colliders)
		{
			if (Boxify.GetBoundsOfColliders(colliders, out var bounds))
			{
				_actor.Map.RequestMapUpdate(new TacticalMap.MapUpdateRequest(bounds, "Yuggoth shields or walls moved."));
			}
		}

		private void UpdateMapForShields()
		{
			bool hasNavBlockers;
			UpdateMap(GetShieldColliders(out hasNavBlockers));
		}

		/// <summary>
		/// Guard for the shield routines: returns false, after logging an error, when the actor is
		/// not a TacticalActorYuggoth or has no shields.
		/// </summary>
		private bool CheckAndErr()
		{
			TacticalActorYuggoth actor = _actor;
			if (!actor)
			{
				Debug.LogError("YuggothShieldsAbility: Not attached to a TacticalActorYuggoth.");
				return false;
			}
			if (actor.Shields == null || actor.Shields.Length == 0)
			{
				Debug.LogError("YuggothShieldsAbility: TacticalActorYuggoth has no shields nearby.");
				return false;
			}
			return true;
		}

		public void InitShields()
		{
			if (!CheckAndErr())
			{
				return;
			}
			Debug.Log("YuggothShieldsAbility: Initialize shields.");
			TacticalActorYuggoth actor = _actor;
			int shieldCount = actor.Shields.Length;
			_shieldLerps = new Lerper[shieldCount];
			for (int i = 0; i < shieldCount; i++)
			{
				Lerper lerper = new Lerper();
				Transform shieldTransform = actor.Shields[i].transform;
				// Translate mode: the lowered pose is 2 units outward from the actor in the
				// horizontal plane and 5.5 units down. Example: shield bounds centred due east of
				// the actor at its height give an offset of (2, -5.5, 0).
				if (AnimationType == 0)
				{
					lerper.RaisedPos = shieldTransform.position;
					if (Boxify.GetBoundsOfColliders(shieldTransform.GetComponentsInChildren<Collider>(), out var bounds))
					{
						Vector3 outward = (bounds.center - _actor.transform.position).normalized;
						outward *= 2f;
						lerper.LowerdPos = shieldTransform.position + new Vector3(outward.x, -5.5f, outward.z);
					}
				}
				else
				{
					lerper.RaisedPos = shieldTransform.position;
					lerper.RaisedRot = shieldTransform.rotation;
					// Rotate mode: the lowered pose is the shield tipped 70 degrees about its
					// parent's position.
					RotateAroundParent(i, 70f, out lerper.LowerdPos, out lerper.LowerdRot);
				}
				_shieldLerps[i] = lerper;
			}
			// -1 means no shield has been chosen; any other value is kept as it is.
			if (actor.LoweredShield == -1)
			{
				actor.LoweredShield = UnityEngine.Random.Range(0, actor.Shields.Length);
				Debug.Log("YuggothShieldsAbility: Picking random shield: " + actor.LoweredShield);
			}
			// Snaps the lowered shield straight to its end pose without animation, then refreshes
			// the map around the shields.
			Transform loweredShieldTransform = actor.Shields[actor.LoweredShield].transform;
			loweredShieldTransform.position = _shieldLerps[actor.LoweredShield].LowerdPos;
			if (AnimationType != 0)
			{
				loweredShieldTransform.rotation = _shieldLerps[actor.LoweredShield].LowerdRot;
			}
			UpdateMapForShields();
		}

		public override void Activate(object parameter)
		{
			base.Activate(parameter);
			Debug.Log("YuggothShieldsAbility: Activating... num hurts: " + _actor.NumHurtsThisTurn);
		}

		public override void StartTurn()
		{
			// Acts only when the actor was hurt or AlwaysSwap is set; the hurt counter is cleared
			// even if CheckAndErr fails, so hurts never carry over to a later turn.
			if (AlwaysSwap > 0 || _actor.NumHurtsThisTurn > 0)
			{
				if (CheckAndErr())
				{
					if (AlwaysSwap == 2)
					{
						LowerAllShields();
					}
					else if (AlwaysSwap == 3)
					{
						LowerQueensWall();
					}
					else
					{
						PlayAction(SwapShieldsCrt);
					}
				}
				_actor.NumHurtsThisTurn = 0;
			}
		}

		private void PlayShieldMovedEvent(Transform shield)
		{
			if ((bool)YuggothShieldsAbilityDef.ShieldMoveEvent)
			{
				TacActorEventContext tacActorEventContext = new TacActorEventContext(_actor, _actor, shield, new TacticalAbilityTarget(_actor, AttackType.Regular));
				GameUtl.Game().GetComponent<Base.Eventus.EventusManager>().PlayEventDirect(YuggothShieldsAbilityDef.ShieldMoveEvent, tacActorEventContext);
			}
			else
			{
				Debug.LogWarning("YuggothShieldsAbility: shiled move vfx/audio event not supplied.");
			}
		}

		private IEnumerator<NextUpdate> SwapShieldsCrt(PlayingAction action)
		{
			// Counted up for the whole animation and paired with the DecRef after the final map
			// update.
			TacticalActor.TacticalLevel.AnyTerrainMovingInYuggothMission.IncRef();
			TacticalActorYuggoth actor = _actor;
			int toRaise = actor.LoweredShield;
			// Integer Random.Range excludes its upper bound, so offset lies in 1..Length-2 and
			// toLower differs from toRaise. Example: 4 shields, lowered 1, offset 2 gives toLower
			// 3.
			int offset = UnityEngine.Random.Range(1, actor.Shields.Length - 1);
			int toLower = (toRaise + offset) % actor.Shields.Length;
			// LoweredShield is updated before the animation starts, so it already names the new
			// lowered shield while the swap plays.
			actor.LoweredShield = toLower;
			Debug.Log($"YuggothShieldsAbility: Rotating the shields. Raising {toRaise} Lowering: {toLower}");
			Transform tr = actor.Shields[toRaise].transform;
			Transform tl = actor.Shields[toLower].transform;
			// Start poses are captured once, so each frame interpolates from the same origin with
			// a growing fraction, giving a linear move.
			Vector3 ir = tr.position;
			Vector3 il = tl.position;
			Quaternion iqr = tr.rotation;
			Quaternion iql = tl.rotation;
			PlayShieldMovedEvent(tr);
			float t = 0f;
			// t grows with frame time and progress is clamped to 1, so the last frame lands
			// exactly on the end pose before the loop exits once t passes 1.
			while (t <= 1f)
			{
				t += Time.deltaTime * SwapSpeed;
				float progress = Mathf.Min(t, 1f);
				if (AnimationType == 0)
				{
					tr.position = _shieldLerps[toRaise].LerpRaise(ir, progress);
					tl.position = _shieldLerps[toLower].LerpLower(il, progress);
				}
				else
				{
					_shieldLerps[toRaise].LerpRaiseRot(ir, iqr, progress, out var pos, out var rot);
					tr.position = pos;
					tr.rotation = rot;
					_shieldLerps[toLower].LerpLowerRot(il, iql, progress, out pos, out rot);
					tl.position = pos;
					tl.rotation = rot;
				}
				yield return NextUpdate.NextFrame;
			}
			// The map is refreshed only after the motion ends, not on each frame.
			UpdateMapForShields();
			TacticalActor.TacticalLevel.AnyTerrainMovingInYuggothMission.DecRef();
		}

		private Quaternion[] StoreInitialRots()
		{
			int shieldCount = _actor.Shields.Length;
			Quaternion[] rots = new Quaternion[shieldCount];
			for (int i = 0; i < shieldCount; i++)
			{
				rots[i] = _actor.Shields[i].transform.rotation;
			}
			return rots;
		}

		private Vector3[] StoreInitialPoses()
		{
			int shieldCount = _actor.Shields.Length;
			Vector3[] poses = new Vector3[shieldCount];
			for (int i = 0; i < shieldCount; i++)
			{
				poses[i] = _actor.Shields[i].transform.position;
			}
			return poses;
		}

		/// <summary>
		/// Returns every shield except LoweredShield to its raised pose, starting from wherever
		/// each currently is, which undoes LowerAllShieldsCrt while keeping one shield down.
		/// </summary>
		public IEnumerator<NextUpdate> RestoreShieldsCrt(PlayingAction action = null)
		{
			if (!CheckAndErr())
			{
				yield break;
			}
			TacticalActor.TacticalLevel.AnyTerrainMovingInYuggothMission.IncRef();
			Debug.Log("YuggothShieldsAbility: Restore shields config after being lowered. Lowered shield: " + _actor.LoweredShield);
			PlayShieldMovedEvent(_actor.transform);
			// Snapshots of the current poses serve as the fixed start of each interpolation.
			Vector3[] ir = StoreInitialPoses();
			Quaternion[] iqr = StoreInitialRots();
			int shieldCount = ir.Length;
			float t = 0f;
			while (t <= 1f)
			{
				t += Time.deltaTime * MoveAllSpeed;
				float progress = Mathf.Min(t, 1f);
				// Starting after LoweredShield and stopping at shieldCount - 1 raises every shield except
				// the lowered one. Example: 4 shields, lowered 1 gives indices 2, 3, 0.
				int firstIndex = _actor.LoweredShield + 1;
				for (int i = 0; i < shieldCount - 1; i++)
				{
					int shieldIndex = (firstIndex + i) % shieldCount;
					if (AnimationType == 0)
					{
						_actor.Shields[shieldIndex].transform.position = _shieldLerps[shieldIndex].LerpRaise(ir[shieldIndex], progress);
					}
					else
					{
						Transform shieldTransform = _actor.Shields[shieldIndex].transform;
						_shieldLerps[shieldIndex].LerpRaiseRot(ir[shieldIndex], iqr[shieldIndex], progress, out var pos, out var rot);
						shieldTransform.position = pos;
						shieldTransform.rotation = rot;
					}
				}
				yield return NextUpdate.NextFrame;
			}
			UpdateMapForShields();
			TacticalActor.TacticalLevel.AnyTerrainMovingInYuggothMission.DecRef();
		}

		/// <summary>
		/// Moves every shield, including the one already lowered, to its lowered pose.
		/// </summary>
		public IEnumerator<NextUpdate> LowerAllShieldsCrt(PlayingAction action = null)
		{
			if (!CheckAndErr())
			{
				yield break;
			}
			TacticalActor.TacticalLevel.AnyTerrainMovingInYuggothMission.IncRef();
			Debug.Log("YuggothShieldsAbility: Lower all shields. Lowered shield: " + _actor.LoweredShield);
			PlayShieldMovedEvent(_actor.transform);
			Vector3[] il = StoreInitialPoses();
			Quaternion[] iql = StoreInitialRots();
			float t = 0f;
			while (t <= 1f)
			{
				t += Time.deltaTime * MoveAllSpeed;
				float progress = Mathf.Min(t, 1f);
				for (int i = 0; i < il.Length; i++)
				{
					if (AnimationType == 0)
					{
						_actor.Shields[i].transform.position = _shieldLerps[i].LerpLower(il[i], progress);
						continue;
					}
					Transform shieldTransform = _actor.Shields[i].transform;
					_shieldLerps[i].LerpLowerRot(il[i], iql[i], progress, out var pos, out var rot);
					shieldTransform.position = pos;
					shieldTransform.rotation = rot;
				}
				yield return NextUpdate.NextFrame;
			}
			UpdateMapForShields();
			TacticalActor.TacticalLevel.AnyTerrainMovingInYuggothMission.DecRef();
		}

		public void RestoreShields()
		{
			// Queues the restore coroutine on the ActorReactions channel, using the ability's
			// start and clear callbacks.
			ActionComponent.PlayAction(ActionChannel.ActorReactions, true, null, RestoreShieldsCrt, StartPlayingAction, ClearPlayingAction);
		}

		public void LowerAllShields()
		{
			ActionComponent.PlayAction(ActionChannel.ActorReactions, true, null, LowerAllShieldsCrt, StartPlayingAction, ClearPlayingAction);
		}

		public void InitQueensWall()
		{
			// With no wall, _queensWallLerp stays null.
			if (!_actor.QueensWall)
			{
				Debug.Log("YuggothShieldsAbility: No QueensWall supplided on the map.");
				return;
			}
			Debug.Log("YuggothShieldsAbility: Initialize queens wall.");
			_queensWallLerp = new Lerper();
			Transform wallTransform = _actor.QueensWall.transform;
			_queensWallLerp.RaisedPos = wallTransform.position;
			// The lowered pose drops the wall by its own collider height. Example: colliders 4
			// units tall give an offset of (0, -4, 0).
			if (Boxify.GetBoundsOfColliders(GetQueensWallColliders(), out var bounds))
			{
				_queensWallLerp.LowerdPos = wallTransform.position + new Vector3(0f, 0f - bounds.size.y, 0f);
			}
			// A recorded turn means the wall is already down, so it is placed there directly
			// without animation.
			if (_actor.QueenWallDownOnTurn != -1)
			{
				_actor.QueensWall.transform.position = _queensWallLerp.LowerdPos;
				UpdateMapForQueensWall();
			}
		}

		private Collider[] GetQueensWallColliders()
		{
			return _actor.QueensWall.GetComponentsInChildren<Collider>();
		}

		private void UpdateMapForQueensWall()
		{
			UpdateMap(GetQueensWallColliders());
		}

		private IEnumerator<NextUpdate> LowerQueensWallCrt(PlayingAction action)
		{
			TacticalActor.TacticalLevel.AnyTerrainMovingInYuggothMission.IncRef();
			Debug.Log("YuggothShieldsAbility: Lower the queens wall.");
			PlayShieldMovedEvent(_actor.QueensWall.transform);
			Vector3 initialPos = _actor.QueensWall.transform.position;
			float t = 0f;
			while (t <= 1f)
			{
				// At 0.5 per second the wall takes about two seconds, slower than the shields.
				t += Time.deltaTime * 0.5f;
				float progress = Mathf.Min(t, 1f);
				_actor.QueensWall.transform.position = _queensWallLerp.LerpLower(initialPos, progress);
				yield return NextUpdate.NextFrame;
			}
			UpdateMapForQueensWall();
			TacticalActor.TacticalLevel.AnyTerrainMovingInYuggothMission.DecRef();
		}

		public void LowerQueensWall()
		{
			if (!_actor.QueensWall)
			{
				Debug.Log("YuggothShieldsAbility: No QueensWall supplided on the map.");
				return;
			}
			// Recording QueenWallDownOnTurn below makes every later call return here, so the wall
			// is lowered only once.
			if (_actor.QueenWallDownOnTurn != -1)
			{
				return;
			}
			// When it is not the actor's faction's turn, the next turn number is stored. Example:
			// faction turn 5 during another faction's turn stores 6.
			_actor.QueenWallDownOnTurn = _actor.TacticalFaction.TurnNumber;
			if (_actor.TacticalFaction != _actor.TacticalLevel.CurrentFaction)
			{
				_actor.QueenWallDownOnTurn++;
			}
			// Points the camera at the wall before its lowering animation is queued.
			_actor.TacticalActorViewBase.DoCameraChaseParam(_actor.QueensWall.transform, null, false, false, false);
			PlayAction(LowerQueensWallCrt);
		}

		private bool IsQueen(TacticalActorBase actor)
		{
			return actor.HasGameTag(YuggothShieldsAbilityDef.QueenTag);
		}

		/// <summary>
		/// Counts living queen-tagged actors among all TacticalActors on the map.
		/// </summary>
		private int GetNumQueens()
		{
			int queenCount = 0;
			foreach (TacticalActor actor in _actor.Map.GetActors<TacticalActor>())
			{
				queenCount += (IsQueen(actor) && actor.IsAlive) ? 1 : 0;
			}
			return queenCount;
		}

		public void OnSomeoneDied(DeathReport death)
		{
			// Only the death of a queen-tagged actor triggers a count; the wall is lowered once no
			// living queen remains.
			if (!(death.Actor == null) && IsQueen(death.Actor))
			{
				int numQueens = GetNumQueens();
				if (numQueens > 0)
				{
					Debug.Log($"YuggothShieldsAbility: Num queens left: {numQueens}");
				}
				else
				{
					LowerQueensWall();
				}
			}
		}

		/// <summary>
		/// Finds the pose a shield would have after turning angle degrees about its parent's
		/// position: it rotates the transform, reads the result, then restores the original pose,
		/// so nothing stays moved. The axis is horizontal and perpendicular to the line from mesh
		/// centre to pivot, so the shield tips toward or away from the pivot. Without a MeshFilter
		/// the current pose is returned.
		/// </summary>
		private void RotateAroundParent(int shield, float angle, out Vector3 pos, out Quaternion rot)
		{
			Transform shieldTransform = _actor.Shields[shield].transform;
			Vector3 originalPos = shieldTransform.position;
			Quaternion originalRot = shieldTransform.rotation;
			MeshFilter meshFilter = shieldTransform.GetComponentInChildren<MeshFilter>();
			if ((bool)meshFilter)
			{
				Vector3 geomCenter = Boxify.GetGeomCenter(meshFilter);
				Vector3 pivot = shieldTransform.parent.position;
				Vector3 axis = Vector3.Cross(pivot - geomCenter, Vector3.up).normalized;
				shieldTransform.RotateAround(pivot, axis, angle);
				pos = shieldTransform.position;
				rot = shieldTransform.rotation;
				shieldTransform.position = originalPos;
				shieldTransform.rotation = originalRot;
			}
			else
			{
				Debug.LogError("YuggothShieldsAbility: Shield require atleast one mesh filter.");
				pos = originalPos;
				rot = originalRot;
			}
		}
	}
}
