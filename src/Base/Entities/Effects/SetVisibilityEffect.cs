/*
 * Shows or hides every renderer under the target by setting enabled to SetVisible.
 */
using Base.Defs;
using PhoenixPoint.Common.Entities.Addons;
using UnityEngine;

namespace Base.Entities.Effects
{
	public class SetVisibilityEffect : Effect
	{
		public SetVisibilityEffectDef SetVisibilityEffectDef
		{
			get
			{
				return this.Def<SetVisibilityEffectDef>();
			}
		}

		protected override void OnApply(EffectTarget target)
		{
			// Renderers are enabled or disabled, not destroyed, so a later effect with the
			// opposite flag restores them.
			Renderer[] componentsInChildren = target.GameObject.GetComponentsInChildren<Renderer>(AddonPhysicsCrashHackFix.HierarchyCouldBeDisabled);
			foreach (Renderer renderer in componentsInChildren)
			{
				renderer.enabled = SetVisibilityEffectDef.SetVisible;
			}
			base.OnApply(target);
		}
	}
}
