/*
 * Tracks the cursor position for the home screen camera. Each parameter update polls the mouse and
 * stores the new position only when the mouse has moved since the previous update, so a still
 * mouse keeps the last stored value.
 */
using Base.Cameras;
using Base.Core;
using UnityEngine;

namespace PhoenixPoint.Home.Cameras
{
    public class HomeScreenCamera : CameraBehavior
    {
        private Vector2 _cursorScreenPos = Vector2.zero;
        private Vector3 _lastMousePos = Vector3.zero;

        public override Vector2 CursorScreenPos => _cursorScreenPos;

        protected override void UpdateParams()
        {
            var mousePos = Input.mousePosition;
            var delta = mousePos - _lastMousePos;
            _lastMousePos = mousePos;

            if (delta.sqrMagnitude > 0f)
            {
                _cursorScreenPos = mousePos;
            }
        }
    }
}
