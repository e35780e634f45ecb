/*
 * Stretches a mesh along its local Z so that it spans from src to dst, then optionally keeps
 * turning it about that axis to face the main camera each frame.
 */
using Base.Utils.Maths;
using System.Collections;
using UnityEngine;

namespace Base.Utils
{
    public class LineScaler : MonoBehaviour
    {
        public bool Billboard = true;

        Bounds GetLocalBounds()
        {
            return GetComponent<MeshCollider>().sharedMesh.bounds;
        }

        public void SetLine(Vector3 src, Vector3 dst)
        {
            Vector3 dir = dst - src;
            Bounds bounds = GetLocalBounds();
            float scale = dir.magnitude / bounds.size.z;
            transform.localScale = transform.localScale.SetZ(scale);
            // Fraction of the Z extent where the mesh origin sits: bounds min.z -1 and size.z 2
            // give 0.5, so the object is placed at the midpoint.
            float pivot = -bounds.min.z / bounds.size.z;
            transform.position = Vector3.LerpUnclamped(src, dst, pivot);
            transform.rotation = Quaternion.LookRotation(dir, transform.up);
            StopAllCoroutines();
            if (Billboard)
            {
                StartCoroutine(RotateTowardsCamera());
            }
        }

        IEnumerator RotateTowardsCamera()
        {
            while (Billboard)
            {
                transform.rotation = Quaternion.LookRotation(transform.forward, Camera.main.transform.position - transform.position);
                yield return null;
            }
        }
    }
}
