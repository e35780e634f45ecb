/*
 * Holds a source prefab and flags for which categories it covers: EXT objects, ragdoll and
 * non-ragdoll colliders, rigidbodies, joints.
 */
using UnityEngine;

namespace PhoenixPoint.Common.Entities.Addons
{
	public class AddonPrefabSyncer : MonoBehaviour
	{
		public GameObject sourcePrefab;

		public bool EXT_Objects = true;

		public bool RagdollColliders = true;

		public bool NonRagdollColliders = true;

		public bool Rigidbodies = true;

		public bool Joints = true;
	}
}
