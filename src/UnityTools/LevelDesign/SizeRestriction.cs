/*
 * On Start, copies each axis of scale into the local scale where its flag is set, once only: with
 * x true and scale (2,0,0), a local scale of (1,1,1) becomes (2,1,1).
 */
using UnityEngine;

namespace UnityTools.LevelDesign
{
    public class SizeRestriction : MonoBehaviour
    {
        public bool x;
        public bool y;
        public bool z;

        public Vector3 scale;

        private void Start()
        {
            Vector3 localScale = transform.localScale;
            transform.localScale = new Vector3(x ? scale.x : localScale.x, 
                y ? scale.y : localScale.y, z ? scale.z : localScale.z);
        }
    }
}
