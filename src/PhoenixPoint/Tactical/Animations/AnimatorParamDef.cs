/*
 * A def asset that names one Animator parameter and stores the value to write to it.
 * SetAnimatorParam picks the Animator setter from AnimParamType, and AnimatorHasParam lets callers
 * check that an animator declares the parameter before writing.
 */
using System;
using System.Linq;
using Base.Defs;
using UnityEngine;

namespace PhoenixPoint.Tactical.Animations
{
	[DontCreateDefaultDefInstance]
	[CreateAssetMenu(fileName = "AnimatorParamDef", menuName = "Defs/Animations/AnimatorParamDef")]
	public class AnimatorParamDef : BaseDef
	{
		public void SetAnimatorParam(Animator animator)
		{
			AnimatorControllerParameterType animParamType = this.AnimParamType;
			if (animParamType == AnimatorControllerParameterType.Float)
			{
				animator.SetFloat(this.AnimParamName, this.FloatValue);
				return;
			}
			if (animParamType == AnimatorControllerParameterType.Int)
			{
				animator.SetInteger(this.AnimParamName, this.IntValue);
				return;
			}
			if (animParamType == AnimatorControllerParameterType.Bool)
			{
				animator.SetBool(this.AnimParamName, this.BoolValue);
				return;
			}
			// Trigger is the last kind handled, and any other enum value throws instead of being
			// skipped.
			if (animParamType != AnimatorControllerParameterType.Trigger)
			{
				throw new ArgumentException(base.name + " noesn't have a param type");
			}
			animator.SetTrigger(this.AnimParamName);
		}

		public bool AnimatorHasParam(Animator animator)
		{
			// The name match ignores case.
			return animator.parameters.Any((AnimatorControllerParameter p) => p.name.Equals(this.AnimParamName, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Selects which value field below is used. The other value fields are ignored, and Trigger
		/// reads none of them.
		/// </summary>
		public AnimatorControllerParameterType AnimParamType;

		public string AnimParamName;

		public bool BoolValue;

		public float FloatValue;

		public int IntValue;
	}
}
