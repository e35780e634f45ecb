/*
 * Def holding the visibility that every renderer is set to.
 */
using UnityEngine;

namespace Base.Entities.Effects
{
	[CreateAssetMenu(fileName = "SetVisibilityEffectDef", menuName = "Defs/Effects/SetVisibilityEffect")]
	public class SetVisibilityEffectDef : EffectDef
	{
		public bool SetVisible;
	}
}
