using System;
using System.Collections.Generic;
using UnityEngine;
using Base.Core;
using UnityEngine.EventSystems;
using Base.Input;
using Base.Utils;
using Base.Utils.GameConsole;
using Base.Utils.Maths;

namespace Base.Cameras
{
	// First person camera. Can rotate around pitch and yaw, and zoom
	public class FirstPersonCamera : CameraBehavior
	{
        // Current pitch/yaw, in degrees
        private float PitchDeg;
        private float YawDeg;

        [ConsoleVariable(Alias = "keyboard_freeaim", Description = "Use the keyboard to control the free aim reticule.")]
        public static bool KeyboardFreeaim = true;
        // FOV params
        [Range(1.0f, 179.0f)]
        public float MinFOV = 20.0f;
        [Range(1.0f, 179.0f)]
        public float MaxFOV = 60.0f;
        public bool ExitOnMaxFOV = true;
        [HideInInspector] // hide it to be able to override it in a derived class
        public float FOV = 60.0f;

        // min and max pitch angle in degrees
        public float MinPitchDeg = -80.0f;
        public float MaxPitchDeg = 80.0f;

        // reference forward direction for clamping Yaw rotation to [MinYawDeg, MaxYawDeg] range
        public bool ClampYawDegrees { get; set; }
        public Vector3 YawForwardReference { get; set; }
        public float MinYawDeg { get; set; } = -360.0f;
        public float MaxYawDeg { get; set; } = 360.0f;


        // Current position of camera
        // Set this to a new value to teleport the camera over there (it no longer flies anywhere)
        private InputController _input;
		private Vector3 _position;

		public float ZoomSpeed = 1.0f;
		private float ScrollZoomConstMult = 0.1f;

		private float ControllerZoomSpeedConstMult = 10f;
		public float ControllerZoomSpeedMult = 1.0f;

		public float ScrollSpeed = 1.0f;
		public float MouseScrollSpeedMult = 1.0f;
		public float ControllerScrollSpeedMult = 1.0f;
		private float ControllerScrollSpeedConstMult = 400.0f;

		public float KeyboardZoomInStep = 10.0f;
		public float KeyboardZoomOutStep = -10.0f;
		public float KeyboardMoveSpeed = 250.0f;

        // Camera animation settings:
        // the duration of a "center on point" animation is
        // Duration = rot_dist_deg / (CameraRotationSpeedDeg + fov_avg * CameraRotationSpeedFOV)
        // rot_dist_deg = sqrt( (pitch_start - pitch_end)^2 + (yaw_start - yaw_end)^2 )
        // fov_avg = (FOV_start + FOV_end)/2
        // and it is never shorter than CameraMinAnimDuration.
        [Header("the rotation speed in fixed degrees")]
        [Header("the rotation speeds can be 0 and add up to reduce the time needed")]
        public float CameraRotationSpeedDeg = 10.0f;
        [Header("the rotation speed as proportion of the FOV")]
        public float CameraRotationSpeedFOV = 1.0f;
        [Header("minimal duration, e.g. when we cancel stepouts and there is no rotation")]
        public float CameraMinAnimDuration = 0.3f;

        private bool _isZooming;
        public AK.Wwise.Event ZoomStart = null;
        public AK.Wwise.Event ZoomEnd = null;

        private float _animDuration;
        private float _deltaFOV = -2.0f;
        private Vector3 _lastMousePos;
        private InputType _lastInputType;

        // while we touch, we don't know if we drag or tap
        // this variable will be true if we "drag" and false if we "tap"
        private bool _dragging;
        public float MouseDragDeadZone = 7.0f;
        private Vector2 _centerScreenPos;

        // pitch/yaw/fov and position at the start of the animation
        private Vector3 _startAnimParams;
        private Vector3 _startAnimPos;

        // move over call back
        FreeCameraParams.FreeCameraMoveOverCallback MoveOverCallback;

        // offset call back
        FreeCameraParams.FreeCameraOffset CamOffset = null;

        // exit call back
        FreeCameraParams.ExitStateCall ExitCall = null;

        private Vector3 _endAnimParams;
        private Vector3 _endAnimPos;
        private float _animStartTime;
        private float _zoomTransitionMiddleValue;
        private bool _mouseButtonDown = false;
        private bool _consumeMouseButtonUp = false;

        private Vector2 _cursorScreenPos;
        private float _maxFovChange { get { return ZoomSpeed*ScrollZoomConstMult*ControllerZoomSpeedConstMult*ControllerZoomSpeedMult; } }

        public Vector3 GetLastPosition()
		{
			return _position;
		}

        public override Vector3 Target { get { return GetTarget(1); } } //point 1 meter in front of the camera, in the view direction

        public override Vector2 CenterScreenPos { get { return _centerScreenPos; } }
        public override Vector2 CursorScreenPos { get { return _cursorScreenPos; } }

        protected new void Awake()
        {
            base.Awake();
            _input = GameUtl.Game().GetComponent<InputController>();
        }

		// Override
        public override void OnActivate(bool activate)
        {
            base.OnActivate(activate);
            
            if (activate)
            {
                // NB make sure we're at higher priority than CameraMgr's event handler at -1
                _input.EventHandlers.AddUnique(HandleInput, -100);
                _mouseButtonDown = false;
            }
            else
            {
                _input.EventHandlers.Remove(HandleInput);
                // Stops the zoom sound so it does not keep playing after the camera is switched
                // off.
                if (_isZooming)
                {
                    _isZooming = false;
                    StopZoomSound();
                }
            }

            if (activate)
            {
                ResetState();
            }
        }

        // Reset internal state
        private void ResetState()
        {
            // Sits just below MaxFOV, so the exit-on-max-FOV check (tolerance 0.1) does not fire
            // straight away; 0.2 is outside that tolerance.
            FOV = MaxFOV-0.2f;
            // Zero rather than the -2 idle marker, so the next UpdateZoom goes through the
            // done-with-zoom path and switches itself idle.
            _deltaFOV = 0.0f;
            // no pitch/yaw has been set yet
            PitchDeg = Single.NaN;
        }

        // Override
        // The FirstPersonCamera supports two hints - CameraHint.FocusOnShootTarget and CameraHint.Rotate. Both
        // take a FreeCameraParams object as param; Rotate animates, FocusOnShootTarget jumps directly.
        public override bool HandleHint(CameraHint hint, object param)
        {
            if (hint == CameraHint.FocusOnShootTarget || hint == CameraHint.Rotate)
            {
                FreeCameraParams originalParams = (FreeCameraParams)param;
                if (hint == CameraHint.Rotate)
                {
                    HandleNewParams(originalParams, true);
                }
                else
                {
                    HandleNewParams(originalParams, false);
                }                
                return true;
            }
            return false;
        }
        
        protected void HandleNewParams(FreeCameraParams animationParams, bool animate)
        {
            if (animate)
            {
                MoveOverCallback = animationParams.MoveOverCallback;
                _startAnimPos = _position;
                _endAnimPos = animationParams.Position;
            }
            else
            {
                _position = animationParams.Position;
            }
            CamOffset = animationParams.CamOffset;
            ExitCall = animationParams.ExitCall;
            CenterCameraAt(animationParams.Target, Mathf.Clamp(animationParams.FOV, MinFOV, MaxFOV), animate);
            CameraAnimation =
                delegate (TimeUnit _)
                {
                    return DefaultCameraAnimation(_);
                };
        }

        protected override CameraParams DefaultCameraAnimation(TimeUnit time)
        {
            // NB this is an animation into a decent looking position, not following the mouse etc.
            if (_animStartTime > 0 && _animDuration > 0)
            {
                // we make the animation now
                float animTime = Mathf.Clamp01((float)((Time.Now - _animStartTime) / _animDuration));

                _position = Vector3.Lerp(_startAnimPos, _endAnimPos, animTime);

                // quadratic ease-out: lerp(param_end, param_start, (1-time)^2)
                float param_end = (1 - animTime) * (1 - animTime);

                // PITCH
                PitchDeg = Mathf.Lerp(_endAnimParams.x, _startAnimParams.x, param_end);
                // YAW
                YawDeg = Mathf.Lerp(_endAnimParams.y, _startAnimParams.y, param_end);
                // Animation set above overrides camera offsets
                if (CamOffset != null)
                {
                    _position = CamOffset(GetTarget(2000.0f));
                }

                // we perform the easing for the zoom only
                // first 20 % of the total time is spent zooming OUT
                // last 20 % of the total time is spent zooming IN
                // 60 % of the total time = normal rotation
                float zoom_out_part = 0.2f;
                // Between 0.2 and 0.8 the FOV is left at whatever the zoom-out phase ended on,
                // which is _zoomTransitionMiddleValue.
                float zoom_in_part = 0.8f;

                if (animTime < zoom_out_part)
                {
                    // only for the first 20 percent
                    // this converts our animTime from 0<-->0.2 to 0.0f<-->1.0f
                    float bias1 = (animTime) * (1 / zoom_out_part);

                    // convert the resulting points by square biasing
                    // 1.0f <--> 0.0f
                    float bias2 = (1 - bias1) * (1 - bias1);
                    // our FOV transition at this point
                    FOV = Mathf.Lerp(_zoomTransitionMiddleValue, _startAnimParams.z, bias2);
                }
                else if (animTime > zoom_in_part)
                {
                    // only for the last 20 percent
                    // this converts our animTime from 0.8<-->1.0 to 0.0f<-->1.0f
                    float bias1 = (animTime - zoom_in_part) * (1 / (1 - zoom_in_part));

                    // convert the resulting point by square biasing
                    // 1.0f <--> 0.0f
                    float bias2 = (1 - bias1) * (1 - bias1);

                    FOV = Mathf.Lerp(_endAnimParams.z, _zoomTransitionMiddleValue, bias2);
                }

                // Clamp01 keeps animTime at 1 once the duration has passed, so the last frame
                // lands exactly on the end values before the callback runs.
                if (animTime >= 1.0f)
                {
                    // call move over here is set
                    _animStartTime = 0;
                    if (MoveOverCallback != null)
                    {
                        MoveOverCallback();
                    }
                }
            }
            else
            {
                // not animtion, do standard

                // Mouse-based pitch/yaw
                Vector2 mouseOffset = GetMouseOffset();
                YawDeg -= mouseOffset.x;
                PitchDeg += mouseOffset.y;
                NormalizeAngles(ref YawDeg, ref PitchDeg);

                // Animation set above overrides camera offsets
                if (CamOffset != null)
                {
                    Vector3 tempPosition = CamOffset(GetTarget(2000.0f));

                    // The 0.005 tolerance stops tiny offset jitter from moving the camera every
                    // frame.
                    if (!Base.Utils.Maths.Utl.Equals(_position, tempPosition, 0.005f))
                    {
                        _position = tempPosition;
                    }
                }
            }
            CameraParams cp = CamUtl.GetCameraParams(_position, YawDeg, 0, PitchDeg, FOV);
            return cp;
        }


        // fit the angles into [-90,90] range for pitch (then clamped to [MinPitchDeg, MaxPitchDeg]) and (-360, 360) for yaw.
        //Additionally offset Yaw degree, to adhere to MinYawDeg and MaxYawDeg constraints. Need to use world space forward direction of element using this cam
        //(if ClampYawDegrees is enabled), and align everything to that direction. (first person cam forward points [0,0,1] direction, so need to introduce that reference
        //in the object instantiating this script. (AKA YawForwardReference is set from the unit that uses the camera)
        protected void NormalizeAngles(ref float yawDeg, ref float pitchDeg)
        {
            // The modulo runs only outside ±360 and keeps the sign, so the next steps still have
            // to fold the value into ±180.
            if (pitchDeg > 360 || pitchDeg < -360)
                pitchDeg = pitchDeg % 360;

            if (pitchDeg > 180)
                pitchDeg -= 360;
            else if (pitchDeg < -180)
                pitchDeg += 360;
            // Pitch past vertical is mirrored back rather than wrapped: 100 becomes 80 and -100
            // becomes -80.
            if (pitchDeg > 90)
                pitchDeg = 180 - pitchDeg;
            else if (pitchDeg < -90)
                pitchDeg = -180 - pitchDeg;

            if (pitchDeg < MinPitchDeg)
                pitchDeg = MinPitchDeg;
            else if (pitchDeg > MaxPitchDeg)
                pitchDeg = MaxPitchDeg;

            // Yaw is only brought inside ±360 and is not wrapped to ±180; the animation code makes
            // up for this with its 180-degree correction.
            if (yawDeg > 360 || yawDeg < -360)
                yawDeg = yawDeg % 360;

            if (!ClampYawDegrees)
                return;

            // YawForwardReference must be non-zero while ClampYawDegrees is on; a zero vector
            // normalizes to zero, and Acos of the dot then gives 90 degrees whatever the yaw is.
            Vector3 forwardDir = YawForwardReference.normalized;
            Vector3 rotatedForwardDir = Quaternion.Euler(0.0f, yawDeg, 0.0f) * Vector3.forward;

            // angle in degrees
            float signedRotation = Mathf.Acos(Vector3.Dot(forwardDir, rotatedForwardDir)) * Mathf.Rad2Deg;
            Vector3 cross = Vector3.Cross(forwardDir, rotatedForwardDir);

            if (Vector3.Dot(Vector3.up, cross) < 0)
            {
                signedRotation = -signedRotation; // ccw
            }

            if (signedRotation < MinYawDeg)
            {
                // Example: MinYawDeg -60 and signedRotation -75 add 15 to yaw, putting it back on
                // the limit.
                yawDeg += (MinYawDeg - signedRotation); // shift it up by how much it overflowed
            }
            else if (signedRotation > MaxYawDeg)
            {
                yawDeg -= (signedRotation - MaxYawDeg); // shift it down by how much it overflowed
            }
        }

        protected override void UpdateParams()
        {
			UpdateZoom();
			UpdateCursorPos();
        }

        private void CenterCameraAt(Vector3 targetPos, float newFOV, bool animate)
        {
            // When animating, the direction is taken from the end position, so the rotation is
            // correct for where the camera will be once the move finishes.
            Quaternion desiredRotation = Quaternion.LookRotation(
                animate ? targetPos - _endAnimPos : targetPos - _position);
            // convert rotation to pitch and yaw
            float newYaw = desiredRotation.eulerAngles.y;
            float newPitch = desiredRotation.eulerAngles.x;
            NormalizeAngles(ref newYaw, ref newPitch);

            // do better initial setup
            if (Base.Utils.Maths.Utl.IsNaN(PitchDeg))
            {
                PitchDeg = newPitch;
                YawDeg = newYaw;
            }

            if (!animate)
            {
                YawDeg = newYaw;
                PitchDeg = newPitch;
                FOV = newFOV;
                // no instant animation here
            }
            else
            {
                // start the animation
                _animStartTime = (float)Time.Now;
                // Picks the shorter way round. Example: current yaw 350 and target 10 give a
                // difference of 340, so the target becomes 370 and the turn is 20 degrees.
                if (YawDeg - newYaw > 180) { newYaw += 360; }
                else if (newYaw - YawDeg > 180) { YawDeg += 360; }
                _startAnimParams = new Vector3(PitchDeg, YawDeg, FOV);
                // end position of camera's yaw & pitch & fov, to be animated into
                _endAnimParams = new Vector3(newPitch, newYaw, newFOV);

                // squared rotation distance of the animation
                float deltaYaw = (YawDeg - newYaw);
                float deltaPitch = (PitchDeg - newPitch);
                // Angle distance for the duration formula in the field comments. Example: a 30°
                // yaw and 40° pitch change gives 50; with speed 10 + 40 FOV × 1 = 50, the duration
                // is 1 s.
                float distSqr = deltaYaw * deltaYaw + deltaPitch * deltaPitch;

                // average FOV during the animation
                float averageFOV = (FOV+ newFOV)/2;


                //the larger the yaw turn, the more we zoom out in the middle of the animation
                float fullRange = Mathf.Abs(deltaYaw) / 180;
                // A 180° yaw turn zooms fully out to MaxFOV at mid-animation; no yaw change keeps
                // the average FOV. Turns larger than 180 are not clamped, so the value can go past
                // MaxFOV.
                _zoomTransitionMiddleValue = Mathf.Lerp(averageFOV, MaxFOV, fullRange);
                // calculate our sweeping duration
                float rotationSpeed = CameraRotationSpeedDeg;
                rotationSpeed += averageFOV * CameraRotationSpeedFOV;

                // A speed of zero or less would divide by zero or give a negative time, so the
                // minimum duration is used.
                if (rotationSpeed > 0)
                {
                    _animDuration = (Mathf.Sqrt(distSqr) / rotationSpeed);
                    if (_animDuration < CameraMinAnimDuration)
                    {
                        _animDuration = CameraMinAnimDuration;
                    }
                }
                else
                {
                    _animDuration = CameraMinAnimDuration;
                }
            }

            CameraAnimation =
                delegate(TimeUnit _)
                {
                    return DefaultCameraAnimation(_);
                };
        }

        // check to see if the cursor 'is' over any sort of the GUI
        private bool IsCursorOverGUI()
        {
            return EventSystem.current.IsPointerOverGameObject();
        }

        // Handle input events
        //
        // left->select (centers the camera on the clicked point)
        // mouse wheel / controller scroll->zoom
        // scroll axes / controller right-stick -> turn
        // numpad +/- -> discrete zoom
        private bool HandleInput(InputEvent ie)
        {
            bool affected = false;

            // Gamepad events are ignored completely while the gamepad is disabled and are left for
            // other handlers.
            if (ie.InputType == InputType.Joystick && !_input.IsGamepadEnabled)
            {
                return false;
            }

            if (KeyboardFreeaim && ie.InputType == InputType.KeyboardMouse)
            {
                if (ie.Name == "Scroll Horizontal")
                {
                    float pixelAngleMagnitude = FOV / Camera.pixelHeight; // angle change for each screen pixel
                    float yawChange = (float)ie.AxisValue * (float)Time.Delta * pixelAngleMagnitude * KeyboardMoveSpeed * (-1f);
                    YawDeg += yawChange;
                    NormalizeAngles(ref YawDeg, ref PitchDeg);
                    affected = true;
                }
                else if (ie.Name == "Scroll Vertical")
                {
                    float pixelAngleMagnitude = FOV / Camera.pixelHeight; // angle change for each screen pixel
                    float pitchChange = (float)ie.AxisValue * (float)Time.Delta * pixelAngleMagnitude * KeyboardMoveSpeed * (-1f);
                    PitchDeg += pitchChange;
                    NormalizeAngles(ref YawDeg, ref PitchDeg);
                    affected = true;
                }
            }

            if (ie.Name == "Select")
            {
                // Clicks on UI also clear the pressed state and pass the event through, so a
                // release over UI never recenters the view.
                if (IsCursorOverGUI())
                {
                    _mouseButtonDown = false;
                    return false;
                }

                if (ie.Type == InputEventType.Pressed)
                {
                    _mouseButtonDown = true;
                }
                else if (ie.Type == InputEventType.Released)
                {
                    _mouseButtonDown = false;

                    // check if we dragged
                    if (!_dragging)
                    {
                        // Aims at a point 1000 units along the cursor ray, and the position stays
                        // put, so this only turns the view toward the click.
                        Ray ray = Camera.ScreenPointToRay(CursorScreenPos);
                        Vector3 destination = ray.GetPoint(1000);
                        _startAnimPos = _position;
                        _endAnimPos = _position;
                        CenterCameraAt(destination, Camera.fieldOfView, true);
                    }

                    // lastly, if we consume something, and we haven't started dragging, consume it
                    if (_consumeMouseButtonUp)
                    {
                        _consumeMouseButtonUp = false;
                        return true;
                    }
                }
            }

            if (ie.Type == InputEventType.AxisUpdate && ie.AxisValue != 0)
            {
                if (ie.Name == "Scroll Horizontal")
                {
                    // mouse wheel (left-right)
                    float pixelAngleMagnitude = FOV / Camera.pixelHeight; // angle change for each screen pixel
                    float yawChange = (float) (ie.AxisValue*Time.Delta*pixelAngleMagnitude*ScrollSpeed);
                    YawDeg += yawChange;
                    NormalizeAngles(ref YawDeg, ref PitchDeg);
                    affected = true;
				} else if (ie.Name == "Joystick Cursor Horizontal")
				{
					// controller right-stick (left-right)
					float pixelAngleMagnitude = FOV / Camera.pixelHeight; // angle change for each screen pixel
					float yawChange = (float) (ie.AxisValue*Time.Delta*pixelAngleMagnitude*ScrollSpeed* ControllerScrollSpeedMult * ControllerScrollSpeedConstMult);
					YawDeg += yawChange;
					NormalizeAngles(ref YawDeg, ref PitchDeg);
					affected = true;
				}
				else if (ie.Name == "Scroll Vertical")
                {
                    // mouse wheel (up-down)
                    float pixelAngleMagnitude = FOV / Camera.pixelHeight; // angle change for each screen pixel
                    float pitchChange = (float)(ie.AxisValue * Time.Delta * pixelAngleMagnitude * ScrollSpeed );
                    PitchDeg += pitchChange;
                    NormalizeAngles(ref YawDeg, ref PitchDeg);
                    affected = true;
                } else if(ie.Name == "Joystick Cursor Vertical"){
					// controller right-stick (up-down)
					float pixelAngleMagnitude = FOV / Camera.pixelHeight; // angle change for each screen pixel
					float pitchChange = (float) (ie.AxisValue*Time.Delta*pixelAngleMagnitude*ScrollSpeed* ControllerScrollSpeedMult * ControllerScrollSpeedConstMult);
					// Subtracted, unlike mouse pitch, so stick direction matches the mouse feel;
					// flipping the sign inverts the stick.
					PitchDeg -= pitchChange;
					NormalizeAngles(ref YawDeg, ref PitchDeg);
					affected = true;
				}
				else if (ie.Name == "Scroll Zoom" || ie.Name == "Joystick Scroll Vertical" || ie.Name == "Joystick Scroll Horizontal")
				{
					// mouse wheel (in/out) or controller scroll (up/down)
					if (ie.Name == "Scroll Zoom") { 
						// Joystick Scroll Horizontal counts as handled but sets no zoom.
						_deltaFOV = (float) (ie.AxisValue*Time.Delta*ZoomSpeed* ScrollZoomConstMult);
					}
					else if(ie.Name == "Joystick Scroll Vertical"){
						_deltaFOV = (float)(ie.AxisValue * Time.Delta * ZoomSpeed * ScrollZoomConstMult * ControllerZoomSpeedConstMult* ControllerZoomSpeedMult);
					}
                    affected = true;
				}
            }

            if (ie.Type == InputEventType.Pressed)
            {
                if (ie.Name == "Discrete Zoom In" || ie.Name == "Discrete Zoom Out")
                {
                    // discrete zoom in (numpad keyboard +) / out (numpad keyboard -)
                    float stepZoom = (ie.Name == "Discrete Zoom In") ? KeyboardZoomInStep : KeyboardZoomOutStep;
                    _deltaFOV = (float)(stepZoom * Time.Delta * ZoomSpeed * ScrollZoomConstMult);
                    affected = true;
                }
            }

            return affected;
        }

        private void UpdateZoom()
        {
			
            // -2 marks zoom as idle; anything below -1 is treated as no zoom request at all.
            if (_deltaFOV < -1.0f)
            {
                if (_isZooming)
                {
                    _isZooming = false;

                    StopZoomSound();
                }
                return;
            }

            float dFov = _deltaFOV;
            // The cap per frame grows with frame time, so the zoom rate stays the same whatever
            // the frame rate.
            float maxChange = (float)(_maxFovChange * Time.Delta);

            // Limit the amount of change we make per frame
            if (maxChange < dFov)
            {
                dFov = maxChange;
            }
            else if (-maxChange > dFov)
            {
                dFov = -maxChange;
            }

            // Ratio to zoom by this frame
            float zoomFactor = 1.0f - dFov;

            float originalFov = FOV;
            FOV = CalculateFov(FOV, zoomFactor);
            bool zooming = !Base.Utils.Maths.Utl.Equals(originalFov, FOV, 0.00001f);

            // Uses a non-short-circuit & on bools, which gives the same result as &&.
            if (!_isZooming & zooming)
            {
                // Start sound

                if (ZoomStart.IsValid())
                {
                    ZoomStart.Post(gameObject);
                }

                _isZooming = true;
            }
            // done with zoom
            else if (Base.Utils.Maths.Utl.Equals(_deltaFOV, 0.0f, 0.00001f) || !zooming)
            {
                _deltaFOV = -2.0f;

                if (_isZooming)
                {
                    _isZooming = false;
                    StopZoomSound();
                }
            }
            // Uses up the part applied this frame. After going idle this leaves _deltaFOV below
            // -1, so later frames exit early.
            _deltaFOV = _deltaFOV - dFov;
            // Zooming fully out can hand control back through ExitCall; this check runs every
            // frame while FOV stays within 0.1 of MaxFOV.
            if (ExitOnMaxFOV && Base.Utils.Maths.Utl.Equals(FOV, MaxFOV, 0.1f))
            {
                if (ExitCall != null)
                {
                    ExitCall();
                }
            }
        }

        private void StopZoomSound()
        {
            if (ZoomEnd.IsValid())
            {
                ZoomEnd.Post(this.gameObject);
            }
        }

		private void UpdateCursorPos()
		{
			InputType curInputType = _input.InputType;
			// Reads back the property, which returns this same field, so the value never changes
			// here.
			_centerScreenPos = CenterScreenPos;

			//only perform on input type change
			if (_lastInputType != _input.InputType)
			{
				if(curInputType == InputType.Joystick){
					_cursorScreenPos = _centerScreenPos;
				}
				_lastInputType = curInputType;
			}
			
			Vector3 mousePos = UnityEngine.Input.mousePosition;
			
			Vector3 mouseDelta = mousePos - _lastMousePos;
			_lastMousePos = mousePos;
			
			// if the mouse moved, use its position
			if (mouseDelta.sqrMagnitude > 0)
			{
				_cursorScreenPos = mousePos;
			}
			else
			{
				// try controller 
				Vector2 controllerAxis = new Vector2(_input.GetAxis("Joystick Cursor Horizontal"), _input.GetAxis("Joystick Cursor Vertical"));
				
				if (controllerAxis.sqrMagnitude > 0)
				{
					Vector2 moveVec = controllerAxis * (float)Time.Delta;
					Vector2 onscreen = (Vector2)Camera.WorldToScreenPoint(CursorWorldPos) + moveVec;
				}
			}
			
			if (_input.InputType == InputType.Joystick)
			{
				// On a gamepad the cursor follows the world cursor point, overriding any mouse
				// position set above.
				_cursorScreenPos = Camera.WorldToScreenPoint(CursorWorldPos);
			}
		}

        private Vector2 GetMouseOffset()
        {
            Vector3 mouseOffset = Vector3.zero;
            mouseOffset.x = _input.GetAxis("Mouse Axis X");
            mouseOffset.y = _input.GetAxis("Mouse Axis Y");
            // Angle change for each screen pixel
            float pixelAngleMagnitude = FOV / Camera.pixelHeight;
            // Example: FOV 60 on a 1080-pixel screen gives about 0.056 degrees per pixel of
            // movement.
            return (Vector2) (mouseOffset*pixelAngleMagnitude)*ScrollSpeed*MouseScrollSpeedMult;
        }

        private float CalculateFov(float originalFov, float delta)
        {
            float finalFov = originalFov*delta;
            if (finalFov < MinFOV)
            {
                finalFov = MinFOV;
            }
            if (finalFov > MaxFOV)
            {
                finalFov = MaxFOV;
            }
            return finalFov;
        }

        /// <summary>
        /// Uses the current yaw and pitch; Target uses 1 unit, and the offset callbacks use 2000.
        /// </summary>
        protected Vector3 GetTarget(float distFromPos)
        {
            var offset = CamUtl.GetRotation(YawDeg, PitchDeg)*(Vector3.forward*distFromPos);
            return _position + offset;
        }
	}
}
