using System;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Animations
{
	/// <summary>
	/// Holds animation clips to play when Jump ability is executed.
	/// </summary>
	[CreateAssetMenu(fileName = "TacActorJumpAbilityAnimActionDef", menuName = "Defs/Animations/Actor Jump Ability Anim Action")]
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public class TacActorJumpAbilityAnimActionDef : TacActorSimpleAbilityAnimActionDef
	{
		/// <summary>
		/// Matches only a JumpAbilityContext whose ability passes the base ability filter and whose
		/// Angle is at or above ConditionAngle for a high jump, or below it otherwise.
		/// </summary>
		public override bool Match(object context)
		{
			if (!(context is TacActorJumpAbilityAnimActionDef.JumpAbilityContext))
			{
				return false;
			}
			TacActorJumpAbilityAnimActionDef.JumpAbilityContext jumpAbilityContext = (TacActorJumpAbilityAnimActionDef.JumpAbilityContext)context;
			if (!base.Match(jumpAbilityContext.Ability))
			{
				return false;
			}
			if (this.HighJump != (jumpAbilityContext.Angle >= this.ConditionAngle))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Clips are listed as start, loop, end. The order is positional, as for the other sets.
		/// </summary>
		public AnimationClip[] GetAllClips()
		{
			return new AnimationClip[]
			{
				this.ClipStart,
				this.Clip,
				this.ClipEnd
			};
		}

		public struct JumpAbilityContext
		{
			public TacticalAbility Ability;

			public float Angle;
		}

		public AnimationClip ClipStart;

		public AnimationClip ClipEnd;

		public bool HighJump = true;

		public float ConditionAngle = 45f;
	}
}
