/*
 * Fades every renderer under the target from white toward SetColor over OverSeconds, one frame at
 * a time on a coroutine.
 */
using System.Collections.Generic;
using Base.Core;
using Base.Defs;
using PhoenixPoint.Common.Entities.Addons;
using UnityEngine;

namespace Base.Entities.Effects
{
	public class SetRendererColorEffect : Effect
	{
		public SetRendererColorEffectDef SetRendererColorEffectDef
		{
			get
			{
				return this.Def<SetRendererColorEffectDef>();
			}
		}

		protected override void OnApply(EffectTarget target)
		{
			Timing.Current.Start(UpdateColor(target));
		}

		private IEnumerator<NextUpdate> UpdateColor(EffectTarget target)
		{
			float t = 0f;
			while (t < 1f)
			{
				// Renderers are fetched again each frame, so any added during the fade are also
				// tinted.
				Renderer[] componentsInChildren = target.GameObject.GetComponentsInChildren<Renderer>(AddonPhysicsCrashHackFix.HierarchyCouldBeDisabled);
				foreach (Renderer renderer in componentsInChildren)
				{
					renderer.material.color = Color.Lerp(Color.white, SetRendererColorEffectDef.SetColor, t);
				}
				// With OverSeconds 2 and a 1/60 s frame, t grows by about 0.0083 per frame, so the
				// fade ends after about 120 frames.
				t = (float)((TimeUnit)t + Timing.Current.Delta / SetRendererColorEffectDef.OverSeconds);
				yield return NextUpdate.NextFrame;
			}
			base.OnApply(target);
		}
	}
}
