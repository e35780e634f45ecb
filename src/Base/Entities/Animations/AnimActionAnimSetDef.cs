/*
 * Editor-created asset that pairs one animation action with the clip swaps that apply while that
 * action is active.
 */
using System.Collections.Generic;
using Base.Defs;
using UnityEngine;

namespace Base.Entities.Animations
{
	[CreateAssetMenu(fileName = "AnimActionAnimSetDef", menuName = "Defs/Entities/Animations/AnimActionAnimSet")]
	public class AnimActionAnimSetDef : BaseDef
	{
		public AnimActionDef AnimAction;

		public List<AnimClipReplacement> ClipReplacements;
	}
}
