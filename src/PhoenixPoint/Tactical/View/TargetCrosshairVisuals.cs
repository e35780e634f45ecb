/*
 * Shows or hides a crosshair through its animator's Hidden flag, doing nothing when there is no
 * animator or the object is inactive in the hierarchy.
 */
using Base.UI;
using UnityEngine;
using UnityTools;
using UnityTools.UI.QuasaTra;

namespace PhoenixPoint.Tactical.View
{
    public class TargetCrosshairVisuals : MonoBehaviour, IUITrackerController
    {
        public void SetUITrackerVisible(bool visible)
        {
            Animator animator = GetComponent<Animator>();
            if (animator != null && gameObject.activeInHierarchy)
            {
                animator.SetBool("Hidden", !visible);
            }
        }

    }
}
