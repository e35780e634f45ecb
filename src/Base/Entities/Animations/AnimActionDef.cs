/*
 * Asset naming a single animation action; action sets are keyed by these assets.
 */
using Base.Defs;
using UnityEngine;

namespace Base.Entities.Animations
{
	[CreateAssetMenu(fileName = "AnimActionDef", menuName = "Defs/Entities/Animations/AnimAction")]
	public class AnimActionDef : BaseDef
	{
		public string ActionName;
	}
}
