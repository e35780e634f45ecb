using UnityEngine;

namespace PhoenixPoint.Tactical.Entities
{
    /// <summary>
    /// Keeps this object on the position and rotation of Target, every frame while enabled, or
    /// when UpdateNow is called on a disabled one.
    /// </summary>
    public class ConstrainObject : MonoBehaviour
    {
        public Transform Target;

        private void LateUpdate()
        {
            UpdateNow();
        }

        public void UpdateNow()
        {
            if (Target == null)
            {
                return;
            }
            transform.position = Target.position;
            transform.rotation = Target.rotation;
        }
    }
}
