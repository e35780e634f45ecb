/*
 * Drives a top-down strategy camera that orbits a target point at a heading, distance and fixed
 * vertical angle, moved by scroll axes, mouse drag, edge scrolling, zoom steps, level changes and
 * chases. While active, HandleInput receives input events and turns each into position, distance
 * and heading changes. UpdateParams runs each update: it refreshes the cursor, applies drag or
 * edge offsets, advances any chase, and then steps the damped distance and target. Hints, input
 * and updates all share the chase state in _chaseParams. Delayed temporary chases go through a
 * nested helper, and rotations temporarily replace CameraAnimation with an interpolating function.
 */
using System;
using System.Collections.Generic;
using Base.Input;
using Cinemachine;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Base.Cameras
{
	public class PlanarScrollCamera : CameraBehavior
	{
		#region TEMPORARY CHASE CAMERA

		/// <summary>
		/// Holds one delayed chase plus the chase to return to afterwards. _temporaryChaseStarted
		/// records whether the delay has elapsed, so ending with goBack only restores the saved
		/// chase when the camera actually moved.
		/// </summary>
		private class TemporaryChaseParams
		{
			private PlanarScrollCamera _planarScrollCamera; // Used to access its private fields and methods
			private CameraChaseParams _goBackChaseParams;
			/// <summary>
			/// Set only once the delay has finished. It is never reset, because EndTemporaryChase
			/// discards the whole instance.
			/// </summary>
			private bool _temporaryChaseStarted;
			private Core.IUpdateable _temporaryChaseCrt = null;

			public TemporaryChaseParams(PlanarScrollCamera planarScrollCamera, CameraChaseParams goBackChaseParams)
			{
				_planarScrollCamera = planarScrollCamera;
				_goBackChaseParams = goBackChaseParams;
			}

			public void StartChase(CameraChaseParams chaseParams, float delay)
			{
				// Restarting cancels a pending delay, so at most one delayed chase waits at a
				// time. The go-back chase from construction is kept.
				if (_temporaryChaseCrt != null)
				{
					_temporaryChaseCrt.Stop();
				}
				_temporaryChaseCrt = _planarScrollCamera.Time.Start(TemporaryChase(chaseParams, delay));
			}

			public void EndChase(bool goBack)
			{
				// Stopping cancels a chase still waiting in its delay, so it cannot fire after the
				// temporary chase ends.
				_temporaryChaseCrt.Stop();
				_temporaryChaseCrt = null;
				if (goBack && _temporaryChaseStarted)
				{
					_planarScrollCamera.ChaseImpl(_goBackChaseParams);
				}
				else
				{
					_planarScrollCamera.EndChase();
				}
			}

			private IEnumerator<Core.NextUpdate> TemporaryChase(CameraChaseParams chaseParams, float chaseDelay)
			{
				// With TemporaryChaseDelay 0.3, the chase is applied 0.3 seconds after the
				// request.
				yield return Core.NextUpdate.Seconds(chaseDelay);
				_planarScrollCamera.ChaseImpl(chaseParams);
				_temporaryChaseStarted = true;
			}
		}

		#endregion

		#region PUBLIC FIELDS

		/// <summary>
		/// InitialHeading is also the base angle for OrientTowardsPosition snapping and the heading
		/// restored when free rotation is switched off.
		/// </summary>
		[Header("Initial parameters")]
		public float InitialHeading = 45;

		public float InitialDistanceToTarget = 20;
		public float DistanceToTargetDamping = 5;
		public float VerticalAngle = 45;
		public float DistanceIncrement = 3;
		/// <summary>
		/// Degrees per discrete rotate step, and also the grid that OrientTowardsPosition snaps
		/// headings to.
		/// </summary>
		public float HeadingIncrement = 90;
		public float RotationDuration = 0.5f;
		public AnimationCurve RotationAnimation = AnimationCurve.EaseInOut(0, 0, 1, 1);
		public float FOV = 60;
		/// <summary>
		/// Only x (sideways) and z (forward) are read, in world units per second.
		/// </summary>
		public Vector3 Speed = 10 * Vector3.one;
		public float TargetDamping = 5;
		/// <summary>
		/// Pixels the cursor must move from the press point before a held button counts as a drag
		/// rather than a click.
		/// </summary>
		public int MouseDragDeadZone = 7;
		/// <summary>
		/// Pixels per second at full joystick deflection for the joystick cursor.
		/// </summary>
		public int JoystickMoveSpeed = 750;
		/// <summary>
		/// Width in pixels of the band along each screen edge that triggers edge scrolling.
		/// </summary>
		public int EdgeScrollOffset;
		public int EdgeScrollOffsetOSX;
		public bool EdgeScrollOnlyInFullScreen = true;

		public float AxisAcceleration = 2;
		public bool DampWhenScrolling = true;
		/// <summary>
		/// Damping given to the target on every OffsetCamera. Custom-damped chases overwrite it,
		/// and it is restored from _initialCameraDamping when no chase runs.
		/// </summary>
		public float DampFactor = 5;
		/// <summary>
		/// Added to the distance while "Mouse Scroll Zoom Out" is held and subtracted again on
		/// release.
		/// </summary>
		public float MaxZoomOutDistance = 15;
		public float DiscreteZoomInIncrement = 1;
		public float DiscreteZoomOutIncrement = 1;
		/// <summary>
		/// Both limits bound only the discrete zoom steps; other distance changes are not checked
		/// against them.
		/// </summary>
		public float MaxZoomInLimit = 10;
		public float MaxZoomOutLimit = 25;
		[SerializeField]
		bool CanInputBeDisabled = true;

		public bool InputDisabled { get; set; }

		/// <summary>
		/// Input counts as disabled only when both the serialized permission and the runtime flag
		/// are set.
		/// </summary>
		bool _isInputDisabled { get { return CanInputBeDisabled && InputDisabled; } }

		/// <summary>
		/// Used for both the target and DampFactor, but only while CustomCameraChaseDamp is true
		/// during a non-instant chase.
		/// </summary>
		public float CameraChaseDampFactor = 15;
		public bool CustomCameraChaseDamp = false;
		// How many units the camera travels per second
		public float CameraChaseSpeed = 20;

		[Header("Free camera rotation settings")]
		public bool FreeRotation = false;
		/// <summary>
		/// Upper bound of the per-event heading step in free rotation.
		/// </summary>
		public float FreeRotationStepIncrement = 0.5f;
		private float FreeRotationDuration = 0.0f;
		public float FreeRotationSpeed = 1f;
		public float TemporaryChaseDelay = 0.3f;
 
		public float Heading { get { return _heading; } }

		/// <summary>
		/// Current damped value, which may still be moving toward the destination set by zoom
		/// input.
		/// </summary>
		public float DistanceToTarget { get { return _distanceToTarget.Current; } }

		/// <summary>
		/// FinalTarget is the damped destination; Target is the point the camera currently looks at
		/// on the way there.
		/// </summary>
		public override Vector3 FinalTarget { get { return _target.Target; } }

		public override Vector3 Target { get { return _target.Current; } }

		public override Vector2 CursorScreenPos { get { return _cursorScreenPos; } }

		public override Vector3 CursorWorldPos { get { return _cursorWorldPos; } }

		public override Vector3 CenterWorldPos { get { return _centerWorldPos; } }

		#endregion

		#region PRIVATE FIELDS

		/// <summary>
		/// Per-event heading step for free rotation. It ramps up while a rotate input is held and
		/// decays after release until it reaches zero.
		/// </summary>
		private float _currentHeading = 0.0f;
		/// <summary>
		/// Direction of the decaying spin. It is true after Rotate Left, which adds to the heading.
		/// </summary>
		private bool _IsClockwiseRotation = false;
		private float _heading;
		private DampedFloat _distanceToTarget;
		private DampedVector3 _target;
		private Vector2 _cursorScreenPos;
		private Vector3 _cursorWorldPos;
		private Vector3 _centerWorldPos;
		private InputController _input;
		/// <summary>
		/// Active chase, or null when none. Its LockCameraMovement flag blocks user movement.
		/// </summary>
		private CameraChaseParams _chaseParams;
		private bool _contextualMenuOpen;
		private TemporaryChaseParams _temporaryChaseParams;
		/// <summary>
		/// Start time and position for curve chases, captured by the ChaseTarget hint.
		/// </summary>
		private float _chaseStartTime;
		private Vector3 _chaseStartPos;
		/// <summary>
		/// Starts as an effectively unbounded box in ResetToInitial and is replaced by the Bounds
		/// hint.
		/// </summary>
		private Bounds _bounds;
		private float _floorHeight;
		private float _initialCameraDamping;
		private Vector3 _lastMousePos;
		private InputType _lastInputType;
		private FogSettings _fogSettingsPlanarCamera = new FogSettings{FogDensityMultiplier = 0, BorderFogDensity = 1};
		private bool _dragging;
		/// <summary>
		/// Null while no drag candidate exists, meaning the button is up or the press landed on UI.
		/// </summary>
		private Vector2? _dragStartScreenPos;
		private Vector3 _dragStartWorldPos;
		private bool _mouseButtonDown;
		/// <summary>
		/// Set when a press turns into a drag, so that the following "Select" release is swallowed
		/// instead of acting as a click.
		/// </summary>
		private bool _consumeMouseButtonUp;
		/// <summary>
		/// Pairs a zoom-out press with its release, so the extra distance is removed only once.
		/// </summary>
		private bool _maxZoomOutRequest;
		/// <summary>
		/// Name of the last event HandleInput handled, or empty. UpdateCursorPos reads it when the
		/// input type switches to joystick.
		/// </summary>
		private string _lastHandledEventName;
		/// <summary>
		/// Cached picking ray returned in joystick mode, where the cursor is not the mouse.
		/// </summary>
		private Ray _pickingRay;

		#endregion

		public event Action<bool> OnCameraDragging;
		public event Action OnCameraChangeLevel;

		public override FogSettings GetFogSettings()
		{
			return _fogSettingsPlanarCamera;
		}

		/// <summary>
		/// True while a chase runs and the target is still 0.2 units or more from its destination.
		/// For frame-only chases, it is true while the chase point lies outside the hard frame.
		/// </summary>
		public bool IsDoingChase
		{
			get
			{
				if (_chaseParams == null) return false;
				if (!_chaseParams.ChaseOnlyOutsideFrame)
				{
					return
						Utils.Maths.Utl.GreaterThanOrEqualTo(
							(_chaseParams.GetExpectedFinalPosition(_bounds, _floorHeight) - _target).magnitude, 0.2f,
							Utils.Maths.Utl.Epsilon);
				}

				return !IsInsideCinemachineFrame(_chaseParams.ChasePos);
			}
		}

		/// <summary>
		/// The input controller must be resolved before ResetToInitial, because ResetToInitial
		/// reads its free-rotation setting.
		/// </summary>
		protected new void Awake()
		{
			base.Awake();
			_input = Core.GameUtl.Game().GetComponent<InputController>();
			ResetToInitial();
			_input.OnInputControllerSettingsChanged += InputControllerSettingsChangesHandler;
		}

		protected void ResetToInitial()
		{
			_heading = InitialHeading;
			_distanceToTarget.DampFactor = DistanceToTargetDamping;
			_distanceToTarget.Set(InitialDistanceToTarget);
			_target.DampFactor = TargetDamping;
			_initialCameraDamping = DampFactor;
			_target.Set(Vector3.zero);
			// A box of float.MaxValue size, so ClampToBounds has no practical effect until a
			// Bounds hint arrives.
			_bounds = new Bounds(new Vector3(0,0,0), new Vector3(float.MaxValue, float.MaxValue, float.MaxValue));
			FreeRotation = _input.IsFreeCameraRotationEnabled;
		}
		
		/// <summary>
		/// Clamps only the destination; the current distance then damps toward it.
		/// </summary>
		public void ClampCameraDistance(float minDistance, float maxDistance)
		{
			_distanceToTarget.Target = Mathf.Clamp(_distanceToTarget.Target, minDistance, maxDistance);
		}

		/// <summary>
		/// HandleInput is registered at priority -100 while active. Deactivating also ends any
		/// temporary chase, with go-back.
		/// </summary>
		public override void OnActivate(bool activate)
		{
			base.OnActivate(activate);
			if (activate)
			{
				_input.EventHandlers.AddUnique(HandleInput, -100);
			}
			else
			{
				_input.EventHandlers.Remove(HandleInput);
				EndTemporaryChase();
			}
		}

		/// <summary>
		/// Uses Set, as OffsetCamera's undamped path does for the target, to jump instead of
		/// damping.
		/// </summary>
		public void SetDistanceToTarget(float distance)
		{
			_distanceToTarget.Set(distance);
		}

		protected CameraParams GetCameraParams()
		{
			return CamUtl.GetCameraParams(Target, Heading, DistanceToTarget, VerticalAngle, FOV);
		}

		/// <summary>
		/// Default per-frame camera parameters. SetRotationTransition swaps in its own animation
		/// and restores this one when done.
		/// </summary>
		protected override CameraParams DefaultCameraAnimation(Core.TimeUnit time)
		{
			return GetCameraParams();
		}

		/// <summary>
		/// Only the Bounds and ChaseTarget hints return true. The other hints still take effect but
		/// return false.
		/// </summary>
		public override bool HandleHint(CameraHint hint, object param)
		{
			if (hint == CameraHint.Bounds)
			{
				_bounds = (Bounds)param;
				// Recenters on the bounds center at height 0 and resets the zoom.
				Vector3 newTarget = new Vector3(_bounds.center.x, 0, _bounds.center.z);
				_target.Set(newTarget);
				_distanceToTarget.Set(InitialDistanceToTarget);
				return true;
			}
			else
			if (hint == CameraHint.ChaseTarget)
			{
				Chase((CameraChaseParams)param);
				// Captured after Chase, so an instant chase has already moved the target. These
				// values are the origin for curve chases in UpdateCameraChase.
				_chaseStartTime = Time.Now;
				_chaseStartPos = _target.Current;
				return true;
			}
			else
			if (hint == CameraHint.FloorHeight)
			{
				_floorHeight = (float)param;
				// The bottom is raised to at least 0, and the top is extended by half a floor. For
				// example, a max y of 10 with floor height 4 becomes 12.
				Vector3 min = new Vector3(_bounds.min.x, Mathf.Max(_bounds.min.y, 0), _bounds.min.z);
				Vector3 max = _bounds.max + new Vector3(0, _floorHeight / 2, 0);
				_bounds.SetMinMax(min, max);
			}
			else
			if (hint == CameraHint.Rotate)
			{
				// Only the sign matters: 3 rotates by +HeadingIncrement, -1 by -HeadingIncrement.
				int orientation = (int)param;
				SetRotationTransition(Mathf.Sign(orientation) * HeadingIncrement);
			}
			else
			if (hint == CameraHint.OrientTowardsPosition)
			{
				Vector3 cameraOrientation = (Vector3)param;
				Vector2 movementOrientation = new Vector2(cameraOrientation.x, cameraOrientation.z);
				Vector3 centerOfScreen = (_target).Current;
				Vector2 aimOrientation = movementOrientation - new Vector2(centerOfScreen.x, centerOfScreen.z);
				// Atan2(x, z) gives a compass angle measured from +z. Subtracting InitialHeading
				// before rounding and adding it back snaps to a grid offset by InitialHeading, so
				// with 45 and 90 the result is 45 plus a multiple of 90. The heading is set
				// directly, with no rotation animation.
				float targetHeading = Mathf.Rad2Deg * Mathf.Atan2(aimOrientation.x, aimOrientation.y) - InitialHeading;
				float clampedHeading = Base.Utils.Maths.Utl.RoundToMultiple(targetHeading, HeadingIncrement) + InitialHeading;
				_heading = clampedHeading;
			}
			else
			if (hint == CameraHint.ContextualMenu)
			{
				// While the menu is open, the level-change keys are ignored.
				_contextualMenuOpen = (bool)param;
			}
			return false;
		}

		/// <summary>
		/// In joystick mode the screen cursor is derived from the world point. With mouse input it
		/// stays at the last mouse position, so the pointer is not moved.
		/// </summary>
		public void SnapWorldCursorToPosition(Vector3 snapPosition)
		{
			_cursorWorldPos = snapPosition;

			if (_input.InputType == InputType.Joystick)
			{
				_cursorScreenPos = Camera.WorldToScreenPoint(CursorWorldPos);
			}
			else if (_input.InputType == InputType.KeyboardMouse)
			{
				_cursorScreenPos = _lastMousePos;
			}

			_pickingRay = Camera.ScreenPointToRay(_cursorScreenPos);
		}

		/// <summary>
		/// Returns true when the event is consumed. Movement, distance and heading changes are
		/// accumulated and applied once at the end.
		/// </summary>
		private bool HandleInput(InputEvent ie)
		{
			// When input is disabled or a chase locks movement, only hold-to-zoom-out works: the
			// press adds MaxZoomOutDistance and the release removes it.
			if (_isInputDisabled || _chaseParams != null && _chaseParams.LockCameraMovement)
			{
				if (ie.Name == "Mouse Scroll Zoom Out" && ie.Type == InputEventType.Pressed)
				{
					_distanceToTarget.Target += MaxZoomOutDistance;
					_maxZoomOutRequest = true;
					return true;
				}
				if (ie.Name == "Mouse Scroll Zoom Out" && ie.Type == InputEventType.Released && _maxZoomOutRequest)
				{
					_distanceToTarget.Target -= MaxZoomOutDistance;
					_maxZoomOutRequest = false;
					return true;
				}

				return false;
			}

			// If the InputType type was in joystick mode but we don't have a controller connected currently we do nothing
			// Basically this means that if you use keyboard and mouse previously you will still move the camera with the mouse even if you plug/unplug the controller
			if (ie.InputType == InputType.Joystick && _input.IsGamepadEnabled == false ) return false;

			// Any event whose name contains "gamepad" is discarded
			if (!string.IsNullOrEmpty(ie.Name) && ie.Name.ToLower().Contains("gamepad")) return false;

			// Re-reads the controller setting on every event, so toggling it takes effect without
			// a settings callback.
			if (_input.IsFreeCameraRotationEnabled != FreeRotation)
			{
				FreeRotation = _input.IsFreeCameraRotationEnabled;
			}

			// Tracks the mouse button for drag detection in GetMouseDragOffset. The release that
			// ends a drag is consumed here.
			if (ie.Name == "Select" && ie.InputType == InputType.KeyboardMouse)
			{
				if (ie.Type == InputEventType.Pressed)
				{
					_mouseButtonDown = true;
				}
				else if (ie.Type == InputEventType.Released)
				{
					_mouseButtonDown = false;
					if (_consumeMouseButtonUp)
					{
						_consumeMouseButtonUp = false;
						return true;
					}
				}
			}

			// Uses heading only, with no pitch, so scrolling stays on the horizontal plane.
			// "Right" is Vector3.left rotated, the same convention GetEdgeScrollOffset uses.
			Quaternion headingRotation = CamUtl.GetRotation(Heading, 0);
			Vector3 cameraForward = headingRotation * Vector3.forward;
			Vector3 cameraRight = headingRotation * Vector3.left;

			Vector3 positionChange = Vector3.zero;
			float targetDistanceChange = 0;
			float headingDelta = 0;
			bool handled = false;
			bool changeLevel = false;


			// Free rotation polls held state on every event, whatever its name or type, adding one
			// ramped step per call.
			if (FreeRotation)
			{
				if (_input.IsHeld("Rotate Left") || _input.IsHeld("Rotate Right") ||
				    _input.IsHeld("Joystick Rotate Left") || _input.IsHeld("Joystick Rotate Right"))
				{
					if (_input.IsHeld("Rotate Left") || _input.IsHeld("Joystick Rotate Left"))
					{
						headingDelta += FreeRotationDamping(true);
						_IsClockwiseRotation = true;
					}
					else
						if (_input.IsHeld("Rotate Right") || _input.IsHeld("Joystick Rotate Right"))
					{
						headingDelta -= FreeRotationDamping(true);
						_IsClockwiseRotation = false;
					}

					handled = true;
				}
				else
					if (_currentHeading > 0.0f)
				{
					if (_IsClockwiseRotation)
					{
						headingDelta += FreeRotationDamping(false);
					}
					else
					{
						headingDelta -= FreeRotationDamping(false);
					}
				}
				else
				{
					_currentHeading = 0.0f;
				}
			}
			else
			{
				_currentHeading = 0.0f;
			}

			if (ie.Type == InputEventType.AxisUpdate)
			{
				Vector2 joystickCursor = new Vector2(_input.GetAxis("Joystick Cursor Horizontal"),
					_input.GetAxis("Joystick Cursor Vertical"));
				//is joystick cursor being used at this moment?
				bool isUsingJoystickCursor = joystickCursor.sqrMagnitude > 0;

				if (ie.Name == "Scroll Horizontal" ||
				    (ie.Name == "Joystick Scroll Horizontal" && !isUsingJoystickCursor))
				{
					// Example: AxisValue 1, AxisAcceleration 2, Delta 0.016 and Speed.x 10 move
					// the camera 0.32 units sideways.
					positionChange +=
						(ie.AxisValue * AxisAcceleration * Time.Delta * Speed.x) * cameraRight;
					handled = true;
				}
				else
					if (ie.Name == "Scroll Vertical" || (ie.Name == "Joystick Scroll Vertical" && !isUsingJoystickCursor))
				{
					positionChange +=
						(ie.AxisValue * AxisAcceleration * Time.Delta * Speed.z) * cameraForward;
					handled = true;
				}
				else
					if (ie.Name == "Change Level" &&
					    !Utils.Maths.Utl.Equals(ie.AxisValue, 0, Utils.Maths.Utl.Epsilon))
				{
					// Only the sign is used, so any non-zero value moves exactly one floor. For
					// example, -0.7 gives -_floorHeight.
					float axisValue = ie.AxisValue;
					float axisAbs = Mathf.Abs(axisValue);
					positionChange.y += axisAbs > 0 ? _floorHeight * axisValue / axisAbs : 0;
					changeLevel = true;
					handled = true;
				}
				else if (ie.Name == "Zoom")
				{
				}
				else if (ie.Name == "Discrete Zoom In")
				{
					// A step is taken only if the result stays within the limit. At distance 11
					// with increment 1 and limit 10 it goes to 10; at 10 the step is refused and
					// the event is unhandled.
					if (_distanceToTarget.Target - DiscreteZoomInIncrement >= MaxZoomInLimit)
					{
						targetDistanceChange -= DiscreteZoomInIncrement;
						handled = true;
					}
				}
				else if (ie.Name == "Discrete Zoom Out")
				{
					if (_distanceToTarget.Target + DiscreteZoomOutIncrement <= MaxZoomOutLimit)
					{
						targetDistanceChange += DiscreteZoomOutIncrement;
						handled = true;
					}
				}
			}
			else if (ie.Type == InputEventType.Pressed)
			{
				if (ie.Name == "Rotate Left" && !FreeRotation)
				{
					headingDelta += HeadingIncrement;
					handled = true;
				}
				else if (ie.Name == "Rotate Right" && !FreeRotation)
				{
					headingDelta -= HeadingIncrement;
					handled = true;
				}

				if (ie.Name == "Joystick Rotate Left" && !FreeRotation)
				{
					// Resetting first makes a joystick rotate press give exactly one step.
					headingDelta = 0;
					headingDelta += HeadingIncrement;
					handled = true;
				}
				else if (ie.Name == "Joystick Rotate Right" && !FreeRotation)
				{
					headingDelta = 0;
					headingDelta -= HeadingIncrement;
					handled = true;
				}
				else if (ie.Name == "Mouse Scroll Zoom Out")
				{
					// The whole extra distance is applied at once on press; the release block
					// below undoes it.
					targetDistanceChange = MaxZoomOutDistance;
					_maxZoomOutRequest = true;
					handled = true;
				}
				else if (ie.Name == "Discrete Zoom In")
				{
					if (_distanceToTarget.Target - DiscreteZoomInIncrement >= MaxZoomInLimit)
					{
						targetDistanceChange -= DiscreteZoomInIncrement;
						handled = true;
					}
				}
				else if (ie.Name == "Discrete Zoom Out")
				{
					if (_distanceToTarget.Target + DiscreteZoomOutIncrement <= MaxZoomOutLimit)
					{
						targetDistanceChange += DiscreteZoomOutIncrement;
						handled = true;
					}
				}
				else if (ie.Name == "Change Level Ascend" && !_contextualMenuOpen)
				{
					// While chasing, this key only ends the chase; the level does not change and
					// the event stays unhandled.
					if (_chaseParams != null)
					{
						EndChase();
					}
					else
					{
						positionChange.y += _floorHeight * 1;
						changeLevel = true;
						handled = true;
					}
				}
				else if (ie.Name == "Change Level Descend" && !_contextualMenuOpen)
				{
					if (_chaseParams != null)
					{
						EndChase();
					}
					else
					{
						positionChange.y += _floorHeight * -1;
						changeLevel = true;
						handled = true;
					}
				}
			}

			// The release undo runs whichever branch handled the press, and only after a press set
			// the flag.
			if (ie.Name == "Mouse Scroll Zoom Out" && ie.Type == InputEventType.Released && _maxZoomOutRequest)
			{
				targetDistanceChange = -MaxZoomOutDistance;
				_maxZoomOutRequest = false;
				handled = true;
			}

			// Only handled events with a changed axis cancel an unlocked chase.
			if (handled && ie.AxisChanged)
				StopCameraChase();
			// OffsetCamera returns early on a zero offset, so calling it unconditionally is
			// harmless.
			OffsetCamera(positionChange, DampWhenScrolling);
			_distanceToTarget.Target += targetDistanceChange;
			if (changeLevel)
			{
				OnCameraChangeLevel?.Invoke();
			}
			// The combined delta starts a single rotation transition per event.
			if (!Utils.Maths.Utl.Equals(headingDelta, 0, Utils.Maths.Utl.Epsilon))
			{
				SetRotationTransition(headingDelta);
			}

			if (handled) _lastHandledEventName = ie.Name;
			else _lastHandledEventName = String.Empty;

			return handled;
		}

		/// <summary>
		/// The cursor is updated first so drag and edge scrolling use this update's cursor. Drag
		/// wins over edge scrolling. The chase is advanced after the offsets so a chase they cancel
		/// does not pull back, and damping is stepped last.
		/// </summary>
		protected override void UpdateParams()
		{
			UpdateCursorPos();
			Vector3 mouseDragOffset = GetMouseDragOffset();
			Vector3 edgeScrollOffset = GetEdgeScrollOffset();
			if (_chaseParams == null || !_chaseParams.LockCameraMovement)
			{
				// A NaN vector means no offset this update.
				if (!Utils.Maths.Utl.IsNaN(mouseDragOffset))
				{
					StopCameraChase();
					// A drag moves the camera without damping so the ground stays under the
					// cursor; edge scrolling is damped.
					OffsetCamera(mouseDragOffset, false);
				}
				else if (!Utils.Maths.Utl.IsNaN(edgeScrollOffset))
				{
					StopCameraChase();
					OffsetCamera(edgeScrollOffset, true);
				}
			}

			UpdateCameraChase();

			float deltaTime = Time.Delta;
			_distanceToTarget.Update(deltaTime);
			_target.Update(deltaTime);
		}

		private void UpdateCameraChase()
		{
			if (_chaseParams == null)
			{
				// With no chase, damping returns to its configured value in case a custom chase
				// damping changed it.
				DampFactor = _initialCameraDamping;
			}
			else
			{
				if (_chaseParams.Instant)
				{
					Vector3 expectedFinalPosition = _chaseParams.GetExpectedFinalPosition(_bounds, _floorHeight);
					// An instant frame-only chase jumps only when the point is outside the frame.
					// It ends right away if EndChaseIfInstant is set.
					if (!_chaseParams.ChaseOnlyOutsideFrame || !IsInsideCinemachineFrame(_chaseParams.ChasePos))
					{
						_target.Set(expectedFinalPosition);
					}
					if (_chaseParams.EndChaseIfInstant)
					{
						EndChase();
					}
				}
				else
				{
					if (CustomCameraChaseDamp)
					{
						_target.DampFactor = CameraChaseDampFactor;
						DampFactor = CameraChaseDampFactor;
					}

					// A curve chase estimates its duration as distance / CameraChaseSpeed and
					// evaluates the curve at elapsed / duration. For example, 40 units at speed 20
					// gives 2 s, so after 1 s the curve is read at 0.5 and clamped to 0–1.
					if (_chaseParams.ChaseCurve != null)
					{
						if (_chaseParams.ChaseOnlyOutsideFrame && IsInsideCinemachineFrame(_chaseParams.ChasePos))
						{
							// A frame-only chase whose point is visible drops its curve. It then
							// falls to the lerp path, which waits until the point leaves the
							// frame.
							_chaseParams.ChaseCurve = null;
						}
						else
						{
							// Once started, the chase is no longer stopped by the point becoming
							// visible.
							_chaseParams.ChaseOnlyOutsideFrame = false;
							if (!ShouldEndChase())
							{
								Vector3 chaseVector = _chaseParams.GetExpectedFinalPosition(_bounds, _floorHeight) -
								                      _chaseStartPos;
								float estimatedDuration = chaseVector.magnitude / CameraChaseSpeed;
								float ratio = (float) ((Time.Now - _chaseStartTime) / estimatedDuration);
								float evaluation = Mathf.Clamp01(_chaseParams.ChaseCurve.Evaluate(ratio));
								_target.Set(_chaseStartPos + chaseVector * evaluation);
							}
							else
							{
								// Arrived: the curve is dropped and the chase finishes through
								// plain damping.
								_chaseParams.ChaseCurve = null;
							}
						}
					}
					else
					{
						//Base chase: Lerps current position to the chase one
						if (_chaseParams.ChaseOnlyOutsideFrame && !IsInsideCinemachineFrame(_chaseParams.ChasePos))
						{
							// Cleared once the point leaves the frame, so the chase continues even
							// after the point re-enters it.
							_chaseParams.ChaseOnlyOutsideFrame = false;
						}

						if (!_chaseParams.ChaseOnlyOutsideFrame)
						{
							_target.Target = _chaseParams.GetExpectedFinalPosition(_bounds, _floorHeight);
						}
					}

					//Cursor should stay over the chase transform
					if (_chaseParams.SnapToFloorHeight)
					{
						// The view ray is scaled so its vertical component is 1. Adding
						// distanceToFloor times it moves along the ray to the nearest floor
						// height, keeping the same screen point. For example, floor height 4 and y
						// 5 round to 4, giving distance -1.
						Vector3 viewDirection =
							CamUtl.GetRotation(Heading, VerticalAngle) * Vector3.forward;
						viewDirection /= Vector3.Dot(viewDirection, Vector3.up);
						float distanceToFloor =
							Mathf.Round(_target.Target.y / _floorHeight) * _floorHeight -
							Vector3.Dot(_target.Target, Vector3.up);
						_target.Target += distanceToFloor * viewDirection;
					}

					// Chases that follow a transform never end on arrival. Other chases end within
					// 0.2 units.
					if (_chaseParams.ChaseTransform == null && ShouldEndChase())
					{
						DampFactor = _initialCameraDamping;
						EndChase();
					}
				}
			}
		}

		/// <summary>
		/// A point more than half a floor above or below the current target counts as outside.
		/// Otherwise, the yaw and pitch angles to the point are compared with the composer's hard
		/// guide rect, converted to angles around the screen center: xMin 0.2 with a 60° horizontal
		/// FOV gives -18°.
		/// </summary>
		private bool IsInsideCinemachineFrame(Vector3 point)
		{
			if (Utils.Maths.Utl.GreaterThan(Mathf.Abs(Vector3.Dot(_target.Current - point, Vector3.up)), _floorHeight / 2, Utils.Maths.Utl.Epsilon))
			{
				return false;
			}
			Vector3 toPoint = point - VirtualCamera.State.FinalPosition;
			Vector3 cameraToPoint = toPoint.normalized;
			
			// Removing the up component leaves the yaw part of the direction; removing the right
			// component leaves the pitch part.
			Vector3 cameraForwardProjToUp = cameraToPoint - Vector3.Dot(cameraToPoint, Camera.transform.up) * Camera.transform.up;
			Vector3 cameraForwardProjToRight = cameraToPoint - Vector3.Dot(cameraToPoint, Camera.transform.right) * Camera.transform.right;
			Vector2 angleBetweenPointAndForward = new Vector2(Vector3.SignedAngle(Camera.transform.forward, cameraForwardProjToUp, Camera.transform.up),
				Vector3.SignedAngle(Camera.transform.forward, cameraForwardProjToRight, Camera.transform.right));
			CinemachineComposer cinemachineComposer = VirtualCamera.GetCinemachineComponent<CinemachineComposer>();

			Rect hardFovGuideRect = cinemachineComposer.HardFovGuideRect;

			float xMin = (hardFovGuideRect.xMin - 0.5f) * cinemachineComposer.HorizontalFOV;
			float xMax = (hardFovGuideRect.xMax - 0.5f) * cinemachineComposer.HorizontalFOV;
			float yMin = (hardFovGuideRect.yMin - 0.5f) * cinemachineComposer.VerticalFOV;
			float yMax = (hardFovGuideRect.yMax - 0.5f) * cinemachineComposer.VerticalFOV;
			return xMin <= angleBetweenPointAndForward.x && angleBetweenPointAndForward.x <= xMax &&
			       yMin <= angleBetweenPointAndForward.y && angleBetweenPointAndForward.y <= yMax;
		}

		/// <summary>
		/// Ignored while a transform is being chased. The go-back target is the given params, else
		/// the current chase, else the current FinalTarget. Repeated calls restart the delay but
		/// keep the first go-back target.
		/// </summary>
		public void DoTemporaryChase(CameraChaseParams chaseParams, CameraChaseParams goBackChaseParams)
		{
			if (_chaseParams != null && _chaseParams.ChaseTransform != null)
			{
				return;
			}

			CameraChaseParams goBackParams = goBackChaseParams ?? _chaseParams;
			if (goBackParams == null)
			{
				goBackParams = new CameraChaseParams { ChaseVector = FinalTarget };
			}

			if (_temporaryChaseParams == null)
			{
				_temporaryChaseParams = new TemporaryChaseParams(this, goBackParams);
			}

			_temporaryChaseParams.StartChase(chaseParams, TemporaryChaseDelay);
		}

		/// <summary>
		/// Always drops the helper, so the next DoTemporaryChase captures a fresh go-back target.
		/// </summary>
		public void EndTemporaryChase(bool goBack = true)
		{
			if (_temporaryChaseParams != null)
			{
				_temporaryChaseParams.EndChase(goBack);
			}
			_temporaryChaseParams = null;
		}

		/// <summary>
		/// Uses the same 0.2-unit arrival threshold as IsDoingChase. It needs a non-null
		/// _chaseParams.
		/// </summary>
		private bool ShouldEndChase()
		{
			Vector3 expectedFinalPosition = _chaseParams.GetExpectedFinalPosition(_bounds, _floorHeight);
			return (_target.Current - expectedFinalPosition).magnitude < 0.2f;
		}

		/// <summary>
		/// An instant chase is applied immediately. This may recurse into EndChase, and so into
		/// ChaseImpl(null), when EndChaseIfInstant is set.
		/// </summary>
		private void ChaseImpl(CameraChaseParams chaseParams)
		{
			_chaseParams = chaseParams;
			if (chaseParams != null && chaseParams.Instant)
			{
				UpdateCameraChase();
			}
		}

		/// <summary>
		/// Unlike ChaseImpl, this cancels any temporary chase without going back. The helper calls
		/// ChaseImpl so it does not cancel itself.
		/// </summary>
		private void Chase(CameraChaseParams chaseParams)
		{
			EndTemporaryChase(false);
			ChaseImpl(chaseParams);
		}

		private void EndChase()
		{
			ChaseImpl(null);
		}

		private void StopCameraChase()
		{
			// Locked chases survive user movement; unlocked ones end.
			if (_chaseParams != null && !_chaseParams.LockCameraMovement)
			{
				EndChase();
			}
		}

		private void InputControllerSettingsChangesHandler()
		{
			//If free camera is not enabled and camera heading isn't the original one we need to restore it.
			if (!_input.IsFreeCameraRotationEnabled)
			{
				FreeRotation = false;
				// Rotates back by the difference: heading 170 with InitialHeading 45 gives -125.
				SetRotationTransition(InitialHeading - _heading);
			}
		}

		/// <summary>
		/// Clamps to the bounds, then snaps y to a floor multiple by truncating toward zero. With
		/// floor height 4, y 7.9 becomes 4 and y -1 becomes 0.
		/// </summary>
		private void OffsetCamera(Vector3 offset, bool damp)
		{
			if (offset == Vector3.zero) return;

			_target.Target += offset;

			// Clamp camera within bounds
			_target.Target = Utils.Maths.Utl.ClampToBounds(_target.Target, _bounds);
			_target.Target.y = (int) (_target.Target.y / _floorHeight) * _floorHeight;

			// During a custom-damped chase, DampFactor holds CameraChaseDampFactor.
			_target.DampFactor = DampFactor;
			if (!damp)
			{
				_target.Set(_target.Target);
			}

			// Only horizontal movement cancels a temporary chase; a pure level change keeps it.
			if (!Utils.Maths.Utl.Equals(offset - Vector3.Dot(offset, Vector3.up) * Vector3.up, Vector3.zero, Utils.Maths.Utl.Epsilon))
			{
				EndTemporaryChase(false);
			}
		}

		/// <summary>
		/// Projects onto the horizontal plane at the target's current height.
		/// </summary>
		private Vector3 ProjectScreenPosOnFloor(Vector3 screenPos)
		{
			return CamUtl.ScreenToWorld(Camera, screenPos, Target.y);
		}

		private void UpdateCursorPos()
		{
			InputType inputType = _input.InputType;
			if (inputType == InputType.Joystick && !_input.IsGamepadEnabled) 
				return;

			// The old center is kept to detect the camera moving under a stationary mouse.
			Vector3 oldCenterPos = _centerWorldPos;
			_centerWorldPos = ProjectScreenPosOnFloor(CenterScreenPos);
			// Clamp center position
			_centerWorldPos = Utils.Maths.Utl.ClampToBounds(_centerWorldPos, _bounds);
			
			if (_lastInputType != _input.InputType)
			{
				if (inputType == InputType.KeyboardMouse)
				{ 
					// When returning to mouse use, cursor should go to screen center temporarily
					_cursorScreenPos = CenterScreenPos;
				}
				else if (inputType == InputType.Joystick)
				{
					// Switching to joystick right after a keyboard scroll recenters the cursor and
					// chases to it.
					if (_lastHandledEventName == "Scroll Horizontal" || _lastHandledEventName == "Scroll Vertical")
					{
						_cursorScreenPos = CenterScreenPos;
						_cursorWorldPos = _centerWorldPos;
						Chase(new CameraChaseParams{ChaseVector = CursorWorldPos});
					}
				}
				_lastInputType = inputType;
			}

			// Mouse movement takes priority; the joystick cursor is read only when the mouse did
			// not move.
			Vector3 mousePos = UnityEngine.Input.mousePosition;
			Vector3 lastFrameMouseMovement = mousePos - _lastMousePos;
			_lastMousePos = mousePos;

			if (lastFrameMouseMovement.sqrMagnitude > 0)
			{
				_cursorScreenPos = mousePos;
				_cursorWorldPos = ProjectScreenPosOnFloor(CursorScreenPos);
			}
			else if (_input.IsGamepadEnabled)
			{
				Vector2 joystickCursor = Vector2.zero;
				if ( _input.IsInputSetLoaded )
				{
					joystickCursor = new Vector2(_input.GetAxis("Joystick Cursor Horizontal"), _input.GetAxis("Joystick Cursor Vertical"));
				}
				if (joystickCursor.sqrMagnitude > 0)
				{

					// Example: axis 1, JoystickMoveSpeed 750 and Delta 0.02 move the cursor 15
					// pixels.
					Vector2 screenMovement = joystickCursor * JoystickMoveSpeed * Time.Delta;
					Vector3 viewportPosition = Camera.WorldToViewportPoint(CursorWorldPos);
					bool cursorIsVisible = (viewportPosition.z > 0) && (viewportPosition.x >= 0 && viewportPosition.x <= 1) && (viewportPosition.y >= 0 && viewportPosition.y <= 1);
					// When the world cursor is off screen the move is skipped, and the chase below
					// brings the camera back to it.
					if (cursorIsVisible)
					{
						Vector2 screenPos = Camera.WorldToScreenPoint(CursorWorldPos);
						screenPos += screenMovement;
						_cursorWorldPos = ProjectScreenPosOnFloor(screenPos);
						_cursorWorldPos = Utils.Maths.Utl.ClampToBounds(CursorWorldPos, _bounds);
						_pickingRay = Camera.ScreenPointToRay(CursorScreenPos);
					}
					// The camera chases the joystick cursor so it stays in view. Chase also
					// cancels any temporary chase.
					Chase(new CameraChaseParams{ChaseVector = CursorWorldPos});
				}
				if (_input.InputType == InputType.Joystick)
				{
					_cursorScreenPos = Camera.WorldToScreenPoint(CursorWorldPos);
				}
			}
			else if (!Utils.Maths.Utl.Equals(oldCenterPos, _centerWorldPos, Utils.Maths.Utl.Epsilon))
			{
				// Screen has moved underneath cursor -> Update cursor screen position
				_cursorScreenPos = mousePos;
				// Re-projects the unchanged mouse position onto the moved ground.
				_cursorWorldPos = ProjectScreenPosOnFloor(CursorScreenPos);
			}
			
			// Raised on every cursor update with the current drag state, not only when it changes.
			OnCameraDragging?.Invoke(_dragging);
		}

		/// <summary>
		/// Returns the NaN vector unless a drag is in progress. A press over UI never becomes a
		/// drag candidate.
		/// </summary>
		private Vector3 GetMouseDragOffset()
		{
			if (_mouseButtonDown)
			{
				if (_dragStartScreenPos.HasValue)
				{
					if (!_dragging)
					{
						// Wait and see if it's a click or a drag
						if ((CursorScreenPos - _dragStartScreenPos)?.magnitude > MouseDragDeadZone)
						{
							_dragging = true;
							_consumeMouseButtonUp = true;
						}
					}
					if (_dragging)
					{
						// It is a drag -> Screen drags towards the cursor
						Vector3 cursorProjection = ProjectScreenPosOnFloor(CursorScreenPos);
						// The offset keeps the world point under the press beneath the cursor. y
						// is zeroed so dragging never changes level.
						Vector3 offset = _dragStartWorldPos - cursorProjection;
						offset.y = 0;
						return offset;
					}
				}
				else if (!EventSystem.current.IsPointerOverGameObject())
				{
					// Start of a potential drag
					_dragStartScreenPos = CursorScreenPos;
					_dragStartWorldPos = ProjectScreenPosOnFloor(CursorScreenPos);
				}
			}
			else
			{
				// Releasing the button clears both the drag and its start point.
				_dragging = false;
				_dragStartScreenPos = null;
			}

			return Utils.Maths.Utl.Vector3NaN;
		}

		private Vector3 GetEdgeScrollOffset()
		{
			// With the flag set, edge scrolling is off in the editor and in windowed mode. It is
			// always off after joystick input.
			if (EdgeScrollOnlyInFullScreen)
			{
				if (!Screen.fullScreen || Application.isEditor)
				{
					return Utils.Maths.Utl.Vector3NaN;
				}
			}
			if (_lastInputType == InputType.Joystick)
			{
				return Utils.Maths.Utl.Vector3NaN;
			}

			int screenWidth = Camera.pixelWidth;
			int screenHeight = Camera.pixelHeight;
			Vector3 screenScrollOffset = Vector3.zero;
			Quaternion headingRotation = CamUtl.GetRotation(Heading, 0);
			Vector3 cameraForward = headingRotation * Vector3.forward;
			Vector3 cameraRight = headingRotation * Vector3.left;
			bool offsetNeeded = false;
			
			// x at or below the band moves along cameraRight (rotated Vector3.left). With an
			// offset of 0 and a width of 1920, the edges trigger at x ≤ 0 and x ≥ 1919.
			if (CursorScreenPos.x <= EdgeScrollOffset)
			{
				screenScrollOffset += Time.Delta * Speed.x * cameraRight;
				offsetNeeded = true;
			}
			else if (CursorScreenPos.x >= screenWidth - EdgeScrollOffset - 1)
			{
				screenScrollOffset -= Time.Delta * Speed.x * cameraRight;
				offsetNeeded = true;
			}

			// The vertical edges use the same band width.
			int edgeOfScreen = EdgeScrollOffset;
		
			if (CursorScreenPos.y <= edgeOfScreen)
			{
				screenScrollOffset -= Time.Delta * Speed.z * cameraForward;
				offsetNeeded = true;
			}
			else if (CursorScreenPos.y >= screenHeight - EdgeScrollOffset - 1)
			{
				screenScrollOffset += Time.Delta * Speed.z * cameraForward;
				offsetNeeded = true;
			}

			return offsetNeeded ? screenScrollOffset : Utils.Maths.Utl.Vector3NaN;
		}

		/// <summary>
		/// _heading changes at once, while the animation lerps from the virtual camera's actual
		/// heading toward Heading. Heading is read each frame, so later deltas retarget an ongoing
		/// turn. Reaching the end of the curve restores DefaultCameraAnimation.
		/// </summary>
		private void SetRotationTransition(float headingDelta)
		{
			if (Utils.Maths.Utl.Equals(headingDelta, 0, Utils.Maths.Utl.Epsilon))
				return;

			Vector3 forward = VirtualCameraBase.transform.forward;
			// Atan2(x, z) of the live forward vector, so an interrupted rotation starts from where
			// the camera points.
			float srcHeading = Mathf.Rad2Deg * Mathf.Atan2(forward.x, forward.z);

			// Start timer - free camera or keyboard
			Core.Timer timer;
			if (FreeRotation)
			{
				 timer = new Core.Timer(Time, FreeRotationDuration);			 
			}
			else
			{
				 timer = new Core.Timer(Time, RotationDuration);
			}

			Func<Core.TimeUnit, CameraParams> animation = time =>
			{
				float evaluation = RotationAnimation.Evaluate(timer.Ratio);
				float newHeading = Mathf.LerpAngle(srcHeading, Heading, evaluation);
				if (evaluation >= 1)
				{
					CameraAnimation = DefaultCameraAnimation;
				}

				return CamUtl.GetCameraParams(Target, newHeading, DistanceToTarget, VerticalAngle, FOV);
			};

			CameraAnimation = animation;

			_heading += headingDelta;
			// The modulo keeps the heading within ±360; LerpAngle takes the shortest path, so the
			// wrap does not cause spins.
			_heading %= 360;
		}

		//Damping for free rotation - camera continues moving by itself at a dwindling speed even after releasing the button
		private float FreeRotationDamping(bool isInputHeld)
		{
			// Lerp clamps its factor to 0–1. Example: StepIncrement 0.5, Delta 0.02 and
			// FreeRotationSpeed 1 give 0.01.
			float headingDelta = Mathf.Lerp(0.0f, FreeRotationStepIncrement, (float)Time.Delta * FreeRotationSpeed);

			if (isInputHeld)
			{
				// While held, the step ramps up by headingDelta per call until it reaches
				// FreeRotationStepIncrement.
				if (_currentHeading == 0.0f)
				{
					_currentHeading = headingDelta;
				}
				if (_currentHeading < FreeRotationStepIncrement)
				{
					_currentHeading += headingDelta;
				}
			}
			else
			if (FreeRotation && _currentHeading > 0.0f)
			{
				_currentHeading -= headingDelta;
			}

			return Mathf.Clamp(_currentHeading, 0.0f, FreeRotationStepIncrement);
		}

		public override String BehaviorInfo()
		{
			return _chaseParams == null ? "" : _chaseParams.ToString();
		}

		public override Ray GetPickingRay()
		{
			// In joystick mode the cached ray is used; otherwise the ray is built from the current
			// cursor.
			if (_lastInputType == InputType.Joystick)
			{
				return _pickingRay;
			}
			return Camera.ScreenPointToRay(CursorScreenPos);
		}
	}
}
