/*
 * Editor-only marker that draws a pin icon a quarter unit above this object's position.
 */
using UnityEngine;

namespace PhoenixPoint.Tactical.Tutorial
{
    public class TacticalTutorialTargetPosition : MonoBehaviour
    {
        private void OnDrawGizmos()
        {
            Gizmos.DrawIcon(base.transform.position + Vector3.up * 0.25f, "icon_pin", true);
        }
    }
}
