/*
 * Defines one navigation clip set (ladders, drops, falls, jumps, runs, mounting, ramming and
 * turns) and the filters for choosing it. ValidateObject reports null equipment entries and body
 * part entries that lack a body part aspect. Match accepts the default context by flag alone, and
 * a shoot context by equipment list, body part list and hand count. GetAllClips flattens single
 * clips and clip sequences into one array, which is used for animator overrides.
 */
using System;
using System.Linq;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Animations
{
	/// <summary>
	/// Holds animation clips to play when character is navigating on the battlefield.
	/// </summary>
	[CreateAssetMenu(fileName = "ActorNavAnimActionDef", menuName = "Defs/Animations/Actor Navigation Anim Action")]
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public class TacActorNavAnimActionDef : TacActorAnimActionBaseDef
	{
		public override void ValidateObject()
		{
			base.ValidateObject();
			if (this.Equipments.Any((EquipmentDef item) => item == null))
			{
				Debug.LogError("AnimAction " + base.name + " has missing item.", this);
			}
			TacticalItemDef[] bodyparts = this.Bodyparts;
			// Only the first entry that is not a body part is reported; a null list skips the
			// check.
			TacticalItemDef tacticalItemDef = (bodyparts != null) ? bodyparts.FirstOrDefault((TacticalItemDef item) => item.BodyPartAspectDef == null) : null;
			if (tacticalItemDef != null)
			{
				Debug.LogError("AnimAction " + base.name + " has item set in the body part list, that are not actual body parts. The item: " + tacticalItemDef.name, this);
			}
		}

		public override bool Match(object context)
		{
			if (context is DefaultAnimActionContext)
			{
				return this.IsDefaultAnimatorClips;
			}
			if (!(context is TacActorShootAnimActionDef.ShootContext))
			{
				return false;
			}
			TacActorShootAnimActionDef.ShootContext shootContext = (TacActorShootAnimActionDef.ShootContext)context;
			Equipment weapon = shootContext.Weapon;
			if (weapon == null)
			{
				// Nothing selected: the set needs no equipment filter, no body part filter and a
				// NumberOfHands of 0 or -1.
				return this.Equipments.Length == 0 && this.Bodyparts.Length == 0 && this.NumberOfHands <= 0;
			}
			// Passes when there is no body part filter, or when any addon enumerated from the
			// equipment's root addon has a def listed in Bodyparts.
			bool bodypartsMatch = this.Bodyparts.Length == 0 || weapon.GetAddonsManager().RootAddon.Any((Addon bp) => this.Bodyparts.Contains(bp.AddonDef));
			// With no equipment list, the hand count and body parts decide, and -1 accepts any
			// hand count. Example: NumberOfHands 1, no body parts, and equipment with HandsToUse 1
			// gives a match.
			if (this.Equipments.Length == 0)
			{
				return (weapon.HandsToUse == this.NumberOfHands || this.NumberOfHands == -1) && bodypartsMatch;
			}
			// With an equipment list the hand count is ignored, and both the list and the body
			// part filter must pass.
			return bodypartsMatch && Array.IndexOf<EquipmentDef>(this.Equipments, weapon.EquipmentDef) != -1;
		}

		/// <summary>
		/// Single clips come first, then each sequence's clips are appended in a fixed order; this
		/// order defines the slots for which the default navigation set provides the keys.
		/// </summary>
		public AnimationClip[] GetAllClips()
		{
			return new AnimationClip[]
			{
				this.RamPrepare,
				this.RamFinish,
				this.MountIdle,
				this.JumpUpOneLevel,
				this.JumpOverLowWall,
				this.JumpOverLowWallAlt,
				this.JumpOverLowObstacle,
				this.ClimbUpLowObstacle,
				this.ClimbDownLowObstacle,
				this.ClimbUpLowObstacleAlt,
				this.ClimbDownLowObstacleAlt,
				this.Skids.Left,
				this.Skids.Right
			}.Concat(this.ClimbUpLadder.GetAllClips()).Concat(this.ClimbDownLadder.GetAllClips()).Concat(this.DropDown.GetAllClips()).Concat(this.JumpOverAndDropDown.GetAllClips()).Concat(this.FallNoSupport.GetAllClips()).Concat(this.FallNoSupport.GetAllClips()).Concat(this.JetJump.GetAllClips()).Concat(this.Run.GetAllClips()).Concat(this.Mount.GetAllClips()).Concat(this.Ram.GetAllClips()).Concat(this.TurnSequence.GetAllClips()).ToArray<AnimationClip>();
		}

		public bool IsDefaultAnimatorClips;

		[Header("Filters:")]
		[Tooltip("Selected equipment filter")]
		public EquipmentDef[] Equipments;

		[Tooltip("Bodypart filter, if set, match Equipment AND Bodyparts")]
		public TacticalItemDef[] Bodyparts;

		[Tooltip("This is ignored if selected equipment filter is available. -1 value means ignore this filter.")]
		public int NumberOfHands = -1;

		[Header("Clips:")]
		public ClipSequence ClimbUpLadder;

		public ClipSequence ClimbDownLadder;

		public ClipSequence DropDown;

		public ClipSequence JumpOverAndDropDown;

		public ClipSequence FallNoSupport;

		public ClipSequence JetJump;

		public ClipSequence Run;

		public ClipSequence Mount;

		public AnimationClip RamPrepare;

		public ClipSequence Ram;

		public AnimationClip RamFinish;

		public AnimationClip MountIdle;

		public AnimationClip JumpUpOneLevel;

		public AnimationClip JumpOverLowWall;

		public AnimationClip JumpOverLowWallAlt;

		public AnimationClip JumpOverLowObstacle;

		public AnimationClip ClimbUpLowObstacle;

		public AnimationClip ClimbUpLowObstacleAlt;

		public AnimationClip ClimbDownLowObstacle;

		public AnimationClip ClimbDownLowObstacleAlt;

		public OneShotTurn Skids;

		public TurnAnimationSequence TurnSequence;
	}
}
