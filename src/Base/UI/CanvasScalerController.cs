/*
 * Sets the sibling CanvasScaler's width-or-height match each frame from ControllingDef. It uses
 * the above-threshold value when the cached main camera's aspect is greater than the def's width
 * over height and not equal per Utl.Equals, and the below-threshold value otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Base.UI
{
    [RequireComponent(typeof(CanvasScaler))]
    public sealed class CanvasScalerController : MonoBehaviour
    {
        public CanvasScalerControllerDef ControllingDef;

        private Camera _camera = null;
        private float _lastAppliedMatch = -1;

        public void Update()
        {
            RefreshMatch();
        }

        public void RefreshMatch()
        {
            float controllerAspect = ((float) ControllingDef.ThreshholdWidth) / ControllingDef.ThreshholdHeight;
            float newMatch = -1.0f;

            if (!_camera)
                _camera = UnityEngine.Camera.main;

            float currAspect = _camera.aspect;

            if (currAspect >= controllerAspect && !Base.Utils.Maths.Utl.Equals(currAspect, controllerAspect))
                newMatch = ControllingDef.AboveThreshholdMatch;
            else
                newMatch = ControllingDef.BelowThreshholdMatch;

            // Update the match if it's different
            float difference = _lastAppliedMatch - newMatch;
            // The scaler is written only on a real change, and the -1 start makes the first pass
            // write: for example, match 1 gives a squared difference of 4.
            if (difference * difference > 0.001f)
            {
                GetComponent<CanvasScaler>().matchWidthOrHeight = newMatch;
                _lastAppliedMatch = newMatch;
            }
        }
    }
}
