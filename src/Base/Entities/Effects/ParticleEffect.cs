using Base.Defs;
using UnityEngine;

namespace Base.Entities.Effects
{
	/// <summary>
	/// Creates or removes a particle prefab instance on the target.
	/// </summary>
	public class ParticleEffect : Effect
	{
		public ParticleEffectDef ParticleEffectDef
		{
			get
			{
				return this.Def<ParticleEffectDef>();
			}
		}

		public GameObject ParticleSystem { get; private set; }

		protected override void OnApply(EffectTarget target)
		{
			// Returns null when AttachToTarget is off, so the removal path below has nothing
			// to search unless AttachToTarget is set.
			Transform attachTransform = GetAttachTransform(target);
			if (!ParticleEffectDef.Create)
			{
				if (attachTransform == null)
				{
					return;
				}
				GameObject gameObject = null;
				Transform[] children = attachTransform.GetChildren();
				foreach (Transform transform in children)
				{
					// Matches by name prefix, because instances get names like "Prefab(Clone)".
					// When several match, the last one is removed.
					if (transform.name.StartsWith(ParticleEffectDef.ParticlePrefab.name))
					{
						gameObject = transform.gameObject;
					}
				}
				if (gameObject != null)
				{
					Object.Destroy(gameObject);
				}
				return;
			}
			ParticleSystem = Object.Instantiate(ParticleEffectDef.ParticlePrefab);
			Transform transform2 = ParticleSystem.transform;
			if (ParticleEffectDef.AttachToTarget)
			{
				if (!string.IsNullOrEmpty(ParticleEffectDef.AttachmentSocketName))
				{
					Transform transform3 = target.GameObject.transform.FindTransformInChildren(ParticleEffectDef.AttachmentSocketName);
					if (transform3 == null)
					{
						Debug.LogError(string.Format("Can't find socket with name: {0} in target {1}", ParticleEffectDef.AttachmentSocketName, target.GameObject), ParticleEffectDef);
					}
					// Runs even when the socket is missing; a null parent leaves the instance at
					// the scene root.
					AttachTo(transform2, transform3);
				}
				else
				{
					AttachTo(transform2, target.GameObject.transform);
				}
			}
			else
			{
				transform2.position = target.Position + ParticleEffectDef.PositionOffset;
				// Without attachment, the rotation comes from the target object, so this path
				// still needs a GameObject when UseParentRotation is set.
				transform2.rotation = (ParticleEffectDef.UseParentRotation ? target.GameObject.transform.rotation : Quaternion.identity);
			}
		}

		public void Destroy()
		{
			Object.Destroy(ParticleSystem);
		}

		/// <summary>
		/// Offset is local to the parent. Without parent rotation, the world rotation is reset to
		/// identity.
		/// </summary>
		private void AttachTo(Transform child, Transform parent)
		{
			child.parent = parent;
			child.localPosition = ParticleEffectDef.PositionOffset;
			if (ParticleEffectDef.UseParentRotation)
			{
				child.localRotation = Quaternion.identity;
			}
			else
			{
				child.rotation = Quaternion.identity;
			}
		}

		private Transform GetAttachTransform(EffectTarget target)
		{
			if (!ParticleEffectDef.AttachToTarget)
			{
				return null;
			}
			if (string.IsNullOrEmpty(ParticleEffectDef.AttachmentSocketName))
			{
				return target.GameObject.transform;
			}
			Transform transform = target.GameObject.transform.FindTransformInChildren(ParticleEffectDef.AttachmentSocketName);
			if (transform == null)
			{
				Debug.LogError(string.Format("Can't find socket with name: {0} in target {1}", ParticleEffectDef.AttachmentSocketName, target.GameObject), ParticleEffectDef);
			}
			return transform;
		}
	}
}
