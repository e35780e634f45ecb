/*
 * Each LateUpdate, moves the object to a fixed distance behind and a set height above a target,
 * facing it. Yaw and height ease toward the target's values, while the distance is applied at
 * once, so only turning and climbing lag behind.
 */
using UnityEngine;

namespace UnityStandardAssets.Utility
{
    public class SmoothFollow : MonoBehaviour
    {
        [SerializeField]
        private float distance = 10f;
        [SerializeField]
        private float height = 5f;
        [SerializeField]
        private Transform target;
        [SerializeField]
        private float rotationDamping;
        [SerializeField]
        private float heightDamping;

        private void Start()
        { }

        private void LateUpdate()
        {
            if (!this.target)
            {
                return;
            }
            float y = this.target.eulerAngles.y;
            float wantedHeight = this.target.position.y + this.height;
            float eulerAngle = base.transform.eulerAngles.y;
            float currentHeight = base.transform.position.y;
            // The easing factor is damping times frame time. For example, damping 2 at 0.02 s
            // gives 0.04, which closes 4% of the gap this frame. With damping 0, the yaw and
            // height never change.
            eulerAngle = Mathf.LerpAngle(eulerAngle, y, this.rotationDamping * Time.deltaTime);
            currentHeight = Mathf.Lerp(currentHeight, wantedHeight, this.heightDamping * Time.deltaTime);
            Quaternion quaternion = Quaternion.Euler(0f, eulerAngle, 0f);
            base.transform.position = this.target.position;
            base.transform.position -= (quaternion * Vector3.forward) * this.distance;
            base.transform.position = new Vector3(base.transform.position.x, currentHeight, base.transform.position.z);
            base.transform.LookAt(this.target);
        }
    }
}
