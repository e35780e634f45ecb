/*
 * Character addons manager def that adds a bleed particle effect def and a preview pose animation
 * clip.
 */
using Base.Entities.Effects;
using PhoenixPoint.Common.Entities.Addons;
using UnityEngine;

namespace PhoenixPoint.Common.Entities
{
	[CreateAssetMenu(fileName = "CharacterAddonsManagerDef", menuName = "Defs/Characters/CharacterAddonsManager")]
	public class CharacterAddonsManagerDef : AddonsManagerDef
	{
		public ParticleEffectDef BleedParticleEffectDef;

		public AnimationClip PreviewPoseClip;
	}
}
