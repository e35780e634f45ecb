/*
 * Drives the Geoscape camera, which orbits a point, by default the origin, from a fixed distance,
 * with pitch, yaw and field of view each kept as a damped Current and Target pair. HandleInput and
 * HandleHint mostly write Targets: axis events zoom and rotate, "Select" presses arm mouse
 * dragging, and hints chase or orbit a target. Each frame UpdateParams runs UpdateCursor, which
 * may call DragCamera. It then advances the dampers and rebuilds the rotation and offset that
 * DefaultCameraAnimation turns into the final position. ClampRotation keeps target pitch within
 * ±MaximumPitchDegrees after every rotation write.
 */
using System;
using Base;
using Base.Cameras;
using Base.Core;
using Base.Input;
using UnityEngine;
using UnityEngine.EventSystems;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.Cameras {
    public class GeoscapeCamera : CameraBehavior {
        protected void Awake() {
            base.Awake();
            // The input controller is cached here because OnActivate and HandleInput rely on it
            // and would fail before Awake runs.
            this._input = GameUtl.Game().GetComponent<InputController>();
            this.ResetToInitial();
        }

        /// <summary>
        /// Rebuilds the orbit from the inspector Position: the distance is its length and the
        /// rotation looks from Position back at the origin. Both dampers are snapped with Set so
        /// nothing eases in from stale values.
        /// </summary>
        protected void ResetToInitial() {
            this._camTarget = Vector3.zero;
            this._fov.Set(this.InitialFOV);
            this._fov.DampFactor = this.FOVDamping;
            this._offset = this.Position;
            this._distance = this._offset.magnitude;
            this._rotation = Quaternion.LookRotation(-this.Position, Vector3.up);
            this._eulerRotation.Set(this._rotation.eulerAngles);
            this._eulerRotation.DampFactor = this.RotationDamping;
        }

        protected override CameraParams DefaultCameraAnimation(TimeUnit time) {
            return new CameraParams {
                Position = this._camTarget + this._offset,
                Rotation = this._rotation,
                FOV = this._fov.Current
            };
        }

        public override void OnActivate(bool activate) {
            base.OnActivate(activate);
            if (activate) {
                // AddUnique keeps repeated activations from registering the handler twice;
                // deactivation removes that same handler again.
                this._input.EventHandlers.AddUnique(new InputController.HandlerMethod(this.HandleInput), -100);
                return;
            }
            this._input.EventHandlers.Remove(new InputController.HandlerMethod(this.HandleInput));
        }

        /// <summary>
        /// The order matters: the cursor and drag step may move the rotation Target first, the
        /// dampers then advance, and only then is the offset rebuilt. The offset places the camera
        /// _distance units behind the current rotation, so the distance stays fixed while the angle
        /// changes.
        /// </summary>
        protected override void UpdateParams() {
            this.UpdateCursor();
            this._fov.Update((float)Time.Delta);
            this._eulerRotation.Update((float)Time.Delta);
            this._rotation.eulerAngles = this._eulerRotation.Current;
            this._offset = this._rotation * Vector3.back * this._distance;
            if (this._dragging) {
                this._eulerRotation.Set(this._eulerRotation.Current);
                this.ClampRotation();
            }
        }

        /// <summary>
        /// Two strategies are used. If both last frame's and this frame's cursor rays hit the Globe
        /// layer, the difference of their spherical coordinates is applied to Current and Target
        /// together, so the grabbed globe point follows the cursor with no easing. Otherwise the
        /// pixel delta is scaled by zoom and drag strength, and only Target is moved so the change
        /// is damped.
        /// </summary>
        private void DragCamera(Vector3 offset) {
            if (EventSystem.current == null) {
                return;
            }
            if (EventSystem.current.IsPointerOverGameObject()) {
                return;
            }
            if (offset == Vector3.zero) {
                return;
            }
            global::UnityEngine.Vector3 newRotation = this._eulerRotation;
            RaycastHit raycastHit;
            bool bothHitGlobe = true;
            global::UnityEngine.Vector3 previousHit = Vector3.zero;
            global::UnityEngine.Vector3 cursorHit = Vector3.zero;
            if (!Physics.Raycast(base.Camera.ScreenPointToRay(this._lastMousePos), out raycastHit, 10000f, (int)UnityLayers.Globe)) {
                bothHitGlobe = false;
            } else {
                previousHit = raycastHit.point;
                if (!Physics.Raycast(base.Camera.ScreenPointToRay(this._cursorScreenPos), out raycastHit, 10000f, (int)UnityLayers.Globe)) {
                    bothHitGlobe = false;
                } else {
                    cursorHit = raycastHit.point;
                }
            }
            if (bothHitGlobe) {
                global::UnityEngine.Vector3 angleDelta = this.GetSphericalCoordinates(cursorHit) - this.GetSphericalCoordinates(previousHit);
                newRotation.x += angleDelta.x;
                newRotation.y += angleDelta.y;
                this._eulerRotation.Current = this._eulerRotation.Target = newRotation;
            } else {
                // Zoomed in means smaller turns. With FOV 40, InitialFOV 80 and strength 1.5, a 10
                // pixel upward move lowers pitch by 10 × 0.5 × 1.5 = 7.5 degrees.
                float zoomRatio = this._fov.Current / this.InitialFOV;
                newRotation.x -= offset.y * zoomRatio * this.MouseDragStrength;
                newRotation.y += offset.x * zoomRatio * this.MouseDragStrength;
                this._eulerRotation.Target = newRotation;
            }
            this.ClampRotation();
        }

        /// <summary>
        /// Returns true only for a zoom axis with a nonzero value, or for a "Select" release that
        /// ends a drag. Rotation axes change the camera but still report false.
        /// </summary>
        public bool HandleInput(InputEvent ie) {
            if (!this._inputEnabled) {
                return false;
            }
            bool handled = false;
            if (ie.Type == InputEventType.AxisUpdate) {
                float zoomDelta = 0f;
                if (ie.Name == "Scroll Zoom" && ie.AxisValue != 0f) {
                    // _scrollStep is negative unless InvertMouseZoom is set. With sensitivity 10,
                    // axis 1 and a 0.02 s frame, the FOV target drops by 0.2, which zooms in.
                    zoomDelta = ie.AxisValue * (float)Time.Delta * this._scrollStep;
                    handled = true;
                } else if (ie.Name == "Joystick Geoscape LeftTrigger Zoom Out" && ie.AxisValue != 0f) {
                    // Triggers use eight times the scroll step. With the same numbers this gives
                    // +1.6 for the left trigger and −1.6 for the right, and the result is clamped
                    // to [MinFOV, MaxFOV].
                    zoomDelta = ie.AxisValue * (float)Time.Delta * this._scrollStep * 8f * -1f;
                    handled = true;
                } else if (ie.Name == "Joystick Geoscape RightTrigger Zoom In" && ie.AxisValue != 0f) {
                    zoomDelta = ie.AxisValue * (float)Time.Delta * this._scrollStep * 8f;
                    handled = true;
                }
                this._fov.Target = Mathf.Clamp(this._fov.Target + zoomDelta, this.MinFOV, this.MaxFOV);
            }
            if (ie.Name == "Select") {
                // A "Select" over a UI element cancels any pending press and any drag, and
                // listeners are told that dragging stopped.
                if (EventSystem.current.IsPointerOverGameObject()) {
                    if (this._mouseButtonDown) {
                        this._mouseButtonDown = false;
                        if (this._dragging) {
                            this._dragging = false;
                            Action<bool> cameraDragging = this.CameraDragging;
                            if (cameraDragging != null) {
                                cameraDragging(false);
                            }
                        }
                    }
                } else if (ie.Type == InputEventType.Pressed) {
                    this._mouseButtonDown = true;
                } else if (ie.Type == InputEventType.Released) {
                    this._mouseButtonDown = false;
                    if (this._dragging) {
                        handled = true;
                    }
                }
            }
            if (ie.Type == InputEventType.AxisUpdate) {
                Vector3 rotationDelta = Vector3.zero;
                if (ie.Name == "Scroll Horizontal" && ie.AxisValue != 0f) {
                    rotationDelta.y += ie.AxisValue * this.RotationSpeed * (float)Time.Delta;
                } else if (ie.Name == "Joystick Scroll Horizontal" && ie.AxisValue != 0f && this._input.InputType == InputType.Joystick) {
                    // The stick's sign sets the direction, ControllerInertia scales it by
                    // deflection, and ZoomSpeedFactor scales it by FOV/100. When the inertia curve
                    // returns a negative value, rotation halts at its current angle and this delta
                    // is discarded.
                    rotationDelta.y += Mathf.Sign(ie.AxisValue) * this.RotationSpeed * (float)Time.Delta * this.ControllerInertia.Evaluate(ie.AxisValue) * this.ZoomSpeedFactor.Evaluate((float)this._fov / 100f);
                    if (this.ControllerInertia.Evaluate(ie.AxisValue) < 0f) {
                        this._eulerRotation.Target = this._eulerRotation.Current;
                        rotationDelta = Vector3.zero;
                    }
                    this._controllerStickMagnitude.y = ie.AxisValue;
                }
                if (ie.Name == "Scroll Vertical" && ie.AxisValue != 0f) {
                    rotationDelta.x += ie.AxisValue * this.RotationSpeed * (float)Time.Delta;
                } else if (ie.Name == "Joystick Scroll Vertical" && ie.AxisValue != 0f && this._input.InputType == InputType.Joystick) {
                    rotationDelta.x += Mathf.Sign(ie.AxisValue) * this.RotationSpeed * (float)Time.Delta * this.ControllerInertia.Evaluate(ie.AxisValue) * this.ZoomSpeedFactor.Evaluate((float)this._fov / 100f);
                    if (this.ControllerInertia.Evaluate(ie.AxisValue) < 0f) {
                        this._eulerRotation.Target = this._eulerRotation.Current;
                        rotationDelta = Vector3.zero;
                    }
                    this._controllerStickMagnitude.x = ie.AxisValue;
                }
                // Joystick rotation moves Current and Target together, so it applies without
                // easing. Other input moves only Target and is eased by the damper.
                if (this._input.InputType == InputType.Joystick) {
                    this._eulerRotation.Current += rotationDelta;
                    this._eulerRotation.Target += rotationDelta;
                } else {
                    this._eulerRotation.Target += rotationDelta;
                }
                this.ClampRotation();
            }
            return handled;
        }

        public event Action<bool> CameraDragging;

        public bool IsCameraDragging {
            get {
                return this._dragging;
            }
        }

        public override bool HandleHint(CameraHint hint, object param) {
            bool handled = false;

            switch (hint) {
                case CameraHint.ChaseGeoTarget: {
                    // A chase is ignored while the user drags, so dragging wins over scripted
                    // camera moves.
                    if (!this._dragging) {
                        GeoscapeCameraParams geoscapeCameraParams = (GeoscapeCameraParams)param;
                        this._inputEnabled = geoscapeCameraParams.InputEnabled;
                        if (geoscapeCameraParams.FOV > 0f) {
                            this._fov.Target = geoscapeCameraParams.FOV;
                        }
                        this.NormalizeRotation();
                        Vector3 targetOffset = geoscapeCameraParams.TargetPosition - this._camTarget;

                        // A nonzero Offset replaces both the aim direction and the orbit distance.
                        // Otherwise only the direction to TargetPosition is used and the distance
                        // is kept.
                        if (geoscapeCameraParams.Offset.sqrMagnitude > 0.1f) {
                            targetOffset = geoscapeCameraParams.Offset;
                            this._offset = geoscapeCameraParams.Offset;
                            this._distance = this._offset.magnitude;
                        }
                        Vector3 lookDirection = this._camTarget - targetOffset;

                        this._eulerRotation.Target = Quaternion.LookRotation(lookDirection).eulerAngles;
                        float yawDifference = this._eulerRotation.Target.y - this._eulerRotation.Current.y;
                        // Shifts Current by a full turn so damping takes the short way round. With
                        // Target yaw 10 and Current 350, the difference is −340, so Current
                        // becomes −10 and the camera turns 20 degrees rather than 340.
                        if (Mathf.Abs(yawDifference) > 180f) {
                            this._eulerRotation.Current.y += Mathf.Sign(yawDifference) * 360f;
                        }
                        this.ClampRotation();
                        this._eulerRotation.DampFactor = this.RotationDamping;
                        // InstantChase snaps both Current and Target, skipping the damped move.
                        if (geoscapeCameraParams.InstantChase) {
                            this._eulerRotation.Set(Quaternion.LookRotation(lookDirection).eulerAngles);
                        }
                        handled = true;
                    }
                    break;
                } case CameraHint.Orbit: {
                    Transform orbitTarget = param as Transform;
                    if (orbitTarget == null) {
                        return false;
                    }
                    // An orbit discards the current zoom and angle first, then centres on the
                    // transform and faces it from the inspector Position.
                    this.ResetToInitial();
                    this._camTarget = orbitTarget.position;
                    this._eulerRotation.Set(Quaternion.LookRotation(orbitTarget.position - this.Position, Vector3.up).eulerAngles);
                    handled = true;
                    break;
                }
            }
            return handled;
        }

        private void UpdateCursor() {
            Vector3 mousePosition = Input.mousePosition;
            Vector3 mouseDelta = mousePosition - this._lastMousePos;
            if (mouseDelta.sqrMagnitude > 0f) {
                this._cursorScreenPos = mousePosition;
            }
            // A drag starts only once one frame's squared pixel move exceeds MouseDragDeadZone.
            // With 5, that is more than about 2.24 pixels. On start, Target is set to Current, so
            // any easing still in progress stops and the drag begins from what is on screen.
            if (this._mouseButtonDown) {
                if (this._dragging) {
                    this.DragCamera(mouseDelta);
                } else if (!this._dragging && mouseDelta.sqrMagnitude > this.MouseDragDeadZone) {
                    this._dragging = true;
                    Action<bool> cameraDragging = this.CameraDragging;
                    if (cameraDragging != null) {
                        cameraDragging(true);
                    }
                    this.NormalizeRotation();
                    this.ClampRotation();
                    this._eulerRotation.Target = this._eulerRotation.Current;
                }
            } else if (this._dragging) {
                this.DragCamera(mouseDelta);
                this._dragging = false;
                Action<bool> cameraDragging = this.CameraDragging;
                if (cameraDragging != null) {
                    cameraDragging(false);
                }
            }
            // Stored last so the next frame's delta and DragCamera's previous-hit ray both use
            // this frame's position.
            this._lastMousePos = mousePosition;
        }

        /// <summary>
        /// Works in the space of the globe's Y rotation root, so a spinning globe does not skew the
        /// angles. The root is looked up once and then cached. 57.29578 converts radians to
        /// degrees. On the equator (y = 0) the pitch is 0, and at the top (y equal to the length)
        /// it is −90, before clamping.
        /// </summary>
        private Vector3 GetSphericalCoordinates(Vector3 pos) {
            Vector3 result = default(Vector3);
            if (this._globeYRoot == null) {
                this._globeYRoot = GameUtl.CurrentLevel().GetComponent<GeoLevelController>().SceneReferences.GeoscapeYRotation;
            }
            Vector3 localPos = this._globeYRoot.transform.InverseTransformPoint(pos);
            float yaw = Mathf.Atan2(localPos.z, localPos.x) * 57.29578f + 90f;
            float pitch = -(90f - Mathf.Acos(localPos.y / localPos.magnitude) * 57.29578f);
            pitch = Global.Clamp(pitch, -this.MaximumPitchDegrees, this.MaximumPitchDegrees);

            result.x = pitch;
            result.y = yaw;
            return result;
        }

        /// <summary>
        /// Euler angles read back in [0, 360), so a pitch above 180 is first mapped to its negative
        /// form, for example 350 becomes −10, and then clamped. Only Target is clamped. Current
        /// reaches the limit through the damper.
        /// </summary>
        private void ClampRotation() {
            Vector3 target = this._eulerRotation.Target;
            if (target.x > 180f) {
                target.x -= 360f;
            }
            target.x = Mathf.Clamp(target.x, -this.MaximumPitchDegrees, this.MaximumPitchDegrees);
            this._eulerRotation.Target = target;
        }

        /// <summary>
        /// Both yaws shift by the same multiple of 360, so their gap, and thus the damped turn, is
        /// unchanged. For example, Target 725 and Current 700 become 5 and −20.
        /// </summary>
        private void NormalizeRotation() {
            while (this._eulerRotation.Target.y >= 360f) {
                this._eulerRotation.Target.y -= 360f;
                this._eulerRotation.Current.y -= 360f;
            }
            while (this._eulerRotation.Target.y < 0f) {
                this._eulerRotation.Target.y += 360f;
                this._eulerRotation.Current.y += 360f;
            }
        }

        public override Vector2 CursorScreenPos {
            get {
                return this._cursorScreenPos;
            }
        }

        /// <summary>
        /// A sign-adjusted scroll step: +ScrollSensitivity when InvertMouseZoom is set, otherwise
        /// its negative.
        /// </summary>
        private float _scrollStep {
            get {
                return this.ScrollSensitivity * (this.InvertMouseZoom? 1f : -1f);
            }
        }

        public bool InputEnabled {
            get {
                return this._inputEnabled;
            }
            set {
                this._inputEnabled = value;
            }
        }

        [Range(1f, 180f)]
        [Header("Zoom Properties")]
        public float InitialFOV = 80f;

        [Range(1f, 180f)]
        public float MinFOV = 30f;

        [Range(1f, 180f)]
        public float MaxFOV = 120f;

        [Range(1f, 100f)]
        public float FOVDamping = 5f;

        [Range(1f, 300f)]
        public float ScrollSensitivity = 10f;

        [Header("Rotation Properties")]
        [Range(1f, 100f)]
        public float RotationDamping = 5f;

        [Range(1f, 100f)]
        public float SnapDamping = 20f;

        [Tooltip("The maximum absolute pitch (upwards and downwards)")]
        [Range(0f, 90f)]
        public float MaximumPitchDegrees = 90f;

        [Range(1f, 500f)]
        public float RotationSpeed = 50f;

        [Header("Drag Properties")]
        [Range(1f, 50f)]
        public float MouseDragDeadZone = 5f;

        public float MouseDragStrength = 1.5f;

        /// <summary>
        /// The initial camera position relative to the origin. ResetToInitial takes the orbit
        /// distance and starting angle from it, so it must be nonzero.
        /// </summary>
        public Vector3 Position;

        public bool InvertMouseZoom;

        public AnimationCurve ControllerInertia;

        public AnimationCurve ZoomSpeedFactor;

        protected InputController _input;

        private Transform _globeYRoot;

        public float Offset;

        private DampedFloat _fov;

        private Vector3 _camTarget;

        private Vector3 _offset;

        private float _distance;

        /// <summary>
        /// Pitch is stored in x and yaw in y. Yaw may leave [0, 360) during short-way turns until
        /// NormalizeRotation wraps it.
        /// </summary>
        private DampedVector3 _eulerRotation;

        private Quaternion _rotation;

        private Vector3 _lastMousePos;

        private Vector2 _cursorScreenPos;

        private bool _mouseButtonDown;

        private bool _dragging;

        private Vector3 _controllerStickMagnitude = Vector3.zero;

        private bool _inputEnabled = true;
    }
}
