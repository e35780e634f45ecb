/*
 * Settings for ParticleEffect: which prefab, whether and where to attach it, its offset, its
 * rotation mode, and whether to create or remove it.
 */
using UnityEngine;

namespace Base.Entities.Effects
{
	[CreateAssetMenu(fileName = "ParticleEffectDef", menuName = "Defs/Effects/ParticleEffect")]
	public class ParticleEffectDef : EffectDef
	{
		public GameObject ParticlePrefab;

		public bool AttachToTarget;

		public string AttachmentSocketName;

		public Vector3 PositionOffset;

		public bool UseParentRotation;

		[Tooltip("If true, particle object will be created.\nIf false, will be destroyed.")]
		public bool Create = true;
	}
}
