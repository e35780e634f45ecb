/*
 * Pairs a physics material with its hit effect and hit decal; Init replaces either one that is
 * null with a default HitEffect.
 */
using System;
using UnityEngine;

namespace PhoenixPoint.Common.Core
{
	[Serializable]
	public class MaterialData
	{
		public PhysicMaterial Material;
		public HitEffect HitEffect;
		public HitEffect HitDecal;

		public void Init()
		{
			if (this.HitEffect == null)
			{
				this.HitEffect = new HitEffect();
			}

			if (this.HitDecal == null)
			{
				this.HitDecal = new HitEffect();
			}
		}
	}
}
