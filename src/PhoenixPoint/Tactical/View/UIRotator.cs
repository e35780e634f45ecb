/*
 * Spins the object around its local z axis every frame at DegreesPerSecond, scaled by frame time;
 * negative values spin the other way.
 */
using UnityEngine;
using UnityTools;
using UnityTools.UI.QuasaTra;

namespace PhoenixPoint.Tactical.View
{
    public class UIRotator : MonoBehaviour
    {
        public float DegreesPerSecond = 0;

        private void Update()
        {
            Quaternion rot = transform.localRotation;
            Vector3 euler = rot.eulerAngles;
            float factor = DegreesPerSecond * Time.deltaTime;
            euler.z += factor;
            rot.eulerAngles = euler;
            transform.localRotation = rot;
        }
    }
}
