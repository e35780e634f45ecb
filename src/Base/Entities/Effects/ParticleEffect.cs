/*
 * Creates or removes a particle prefab instance for a target. With Create set, it instantiates the
 * prefab and either parents it to the target or a named socket, or places it at the target
 * position plus the offset. With Create unset, it searches the attach transform's children for one
 * whose name starts with the prefab name and destroys it. Destroy removes the instance this effect
 * created.
 */
using Base.Defs;
using UnityEngine;

namespace Base.Entities.Effects
{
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
				GameObject matchingInstance = null;
				Transform[] children = attachTransform.GetChildren();
				foreach (Transform child in children)
				{
					// Later matches overwrite earlier ones, so only the last matching child is
					// destroyed.
					if (child.name.StartsWith(ParticleEffectDef.ParticlePrefab.name))
					{
						matchingInstance = child.gameObject;
					}
				}
				if (matchingInstance != null)
				{
					Object.Destroy(matchingInstance);
				}
				return;
			}
			ParticleSystem = Object.Instantiate(ParticleEffectDef.ParticlePrefab);
			Transform particleTransform = ParticleSystem.transform;
			if (ParticleEffectDef.AttachToTarget)
			{
				if (!string.IsNullOrEmpty(ParticleEffectDef.AttachmentSocketName))
				{
					Transform socket = target.GameObject.transform.FindTransformInChildren(ParticleEffectDef.AttachmentSocketName);
					if (socket == null)
					{
						Debug.LogError(string.Format("Can't find socket with name: {0} in target {1}", ParticleEffectDef.AttachmentSocketName, target.GameObject), ParticleEffectDef);
					}
					AttachTo(particleTransform, socket);
				}
				else
				{
					AttachTo(particleTransform, target.GameObject.transform);
				}
			}
			else
			{
				particleTransform.position = target.Position + ParticleEffectDef.PositionOffset;
				// Unattached instances read the target's GameObject only when UseParentRotation is
				// set.
				particleTransform.rotation = (ParticleEffectDef.UseParentRotation ? target.GameObject.transform.rotation : Quaternion.identity);
			}
		}

		public void Destroy()
		{
			Object.Destroy(ParticleSystem);
		}

		private void AttachTo(Transform child, Transform parent)
		{
			// Setting parent keeps the world pose, so the offset and rotation are written
			// afterwards, in the parent's space or in world space.
			child.parent = parent;
			child.localPosition = ParticleEffectDef.PositionOffset;
			// UseParentRotation makes the child match the parent's rotation; otherwise the child
			// is set to world identity.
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
			// Logs an error but still returns null when the socket is absent.
			Transform socket = target.GameObject.transform.FindTransformInChildren(ParticleEffectDef.AttachmentSocketName);
			if (socket == null)
			{
				Debug.LogError(string.Format("Can't find socket with name: {0} in target {1}", ParticleEffectDef.AttachmentSocketName, target.GameObject), ParticleEffectDef);
			}
			return socket;
		}
	}
}
