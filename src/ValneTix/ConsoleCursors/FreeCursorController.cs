using System.Collections;
using System.Linq;
using Base.Core;
using Base.Input;
using Base.Levels;
using Base.UI;
using Base.UI.FreeCursor;
using Base.View;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ValneTix.ConsoleCursors
{
    //Inherits from PointerInputModule instead of the normal StandaloneInputMOdule it seems  
    public class FreeCursorController : PointerInputModule
    {
        private FreeCursorSettingsDef _controllerSettings;
        private FreeCursorSettingsDef _controllerSettingsOverride;

        [Tooltip("The canvas that moves as the cursor moves. Just an effect!")]
        public RectTransform movingCanvas;  
        public RectTransform cursorRect;    //The cursor game object.
        public RectTransform boundaries; //The canvas object covering the area on which the cursor can move.
        [Header("Offsets for Cursor Edge Bounds")]
        public float xminOffset;    //Edge offsets for repositioning the cursor
        public float xmaxOffset;
        public float yminOffset;
        public float ymaxOffset;

        //controls for the cursor to only be able to move on the screen - for sizings and such
        private float xMin, xMax, yMin, yMax;

        public GameObject cursorObject;
        public GameObject[] cursors;

        //div-related
        private Vector2 _screenVec;
        private PointerEventData _pointer;
        private Timing _time;

        [Header("Input Controllers")]
        [Tooltip(
            "If you want to switch between Mouse Input and Hand-Held Controller Input, add a game object with a Standalone Input Module attached and call it through the function")]
        public EventSystem mouseEventSystem;     
            //If you want to switch between Mouse Input and Hand-Held Controller Input, add a game object with a Standalone Input Module attached and call it through the function

        #region Cursor Animator Controls
        [Header("Cursor Animator Controls")]
        [Tooltip("The name of the bool that will be called when the cursor is transitioning from DEFAULT to HOVER and vice versa")]
        private Animator _cursorAnimator;
        #endregion

        private InputController _input;      //reference to input

        private float _horizontalValue;

        //controls evidence cursor hovering
        private EventSystem _cursorEventSystem;
        //buttons within the evidence board that we want the free cursor to snap to and return its functions
        //and animations from
        private Selectable _currentHoveredObject;
        public Slider _currentSliderObject;
        private UINavigationalElementsHolder _navigationHolder;
        //special cursor hovering
        private bool _queryForceSnappingWhenObjectIsVisible;
        private Selectable _snapObject;
        private Selectable _snapToObjectCoroutineResult;
        private bool _forceNextFrame;

        private float _hoverSpeedMult = 1;
        private bool canMove = true; //boolean that determines whether the cursor can move depending if it's on set boundaries

        [Tooltip("The speed at which the cursor moves back into the screen if it goes out of bounds")]
        public float repositionForce = 20;

        

        public FreeCursorSettingsDef ControllerSettings
        {
            // A non-null override always wins. Assigning ControllerSettings while an override is
            // set changes nothing visible until the override is cleared.
            get { return _controllerSettingsOverride ?? _controllerSettings; }
            set
            {
                _controllerSettings = value;
                RefreshCursorVisibility();
            }
        }

        public FreeCursorSettingsDef ControllerSettingsOverride
        {
            get { return _controllerSettingsOverride; }
            set
            {
                // HandleInput is added to the override handlers only when the override goes from
                // null to set, and removed only when it goes back to null. Swapping one override
                // for another keeps a single registration.
                if (_controllerSettingsOverride == null && value != null)
                {
                    _input.OverrideEventHandlers.AddUnique(HandleInput, -100);
                }
                else if (_controllerSettingsOverride != null && value == null)
                {
                    _input.OverrideEventHandlers.Remove(HandleInput);
                }

                _controllerSettingsOverride = value;

                RefreshCursorVisibility();
            }
        }

        public bool UsingController { get; private set; }


        public GameObject CursorObject { get; private set; }
        public GameObject InputObject { get; private set; }

        //yes only one is allowed to the controlling one
        public static FreeCursorController ActiveInstance { get; private set; }

        //Are we allowed to use the free cursor currently
        public bool IsFreeCursorActive()
        {
            GameView gameView = GetView();
            if (gameView == null)
                return false;
            // The free cursor needs an initialized view, joystick mode, and either the base
            // settings or the override.
            return gameView.ViewInitialized && (UsingController && ControllerSettings != null);
        }

        public void RefreshCursorVisibility()
        {
            if (CursorObject == null)
                return;
            // Nothing is toggled while visibility already matches. InputObject is activated before
            // the cursor is shown or hidden.
            if (CursorObject.activeInHierarchy == IsFreeCursorActive())
                return;
            InputObject.SetActive(true);
            CursorObject.SetActive(IsFreeCursorActive());
        }

        public GameObject CurrentWorldSpaceInteractableHover { get; set; }

        public Animator CursorAnimator
        {
            get
            {
                // The animator is looked up once from cursorObject and cached.
                if (_cursorAnimator == null)
                    _cursorAnimator = cursorObject.GetComponent<Animator>();
                return _cursorAnimator;
            }
        }

        public void Start()
        {
            //Specific offsets are for setting the cursor in from the edges a certain amount to prevent them from jutting out of casework objects
            xMin = boundaries.rect.width / 2 * -1 + xminOffset;
            xMax = boundaries.rect.width / 2 + xmaxOffset; //Gets the dimensions of the boundaries and multiplies them with the offsets.
            yMin = boundaries.rect.height / 2 * -1 + yminOffset;
            yMax = boundaries.rect.height / 2 + ymaxOffset;

            //---controller logic:
            base.Start();
            _pointer = new PointerEventData(eventSystem);
            _input = GameUtl.Game().GetComponent<InputController>();
            _input.EventHandlers.AddUnique(HandleInput, -100);
            _time = GameUtl.Game().GetComponent<TimeSource>().Timing;
            UsingController = _input.InputType == InputType.Joystick;
            //Set objects to pass to event handler, probably be needing to get input object from controller
            CursorObject = cursorObject;
            InputObject = this.gameObject;
            if (UsingController)
            {
                SetFreeCursorActive(true);
            }
            //---evidence cursor setting setup
            CursorObject.SetActive(false);
        }

        protected override void OnDestroy()
        {
            //remove all hooks
            if (_input != null)
            {
                _input.EventHandlers.Remove(HandleInput);
                if (_controllerSettingsOverride != null)
                {
                    _input.OverrideEventHandlers.Remove(HandleInput);
                }
            }
            FreeCursorSettingsDef.OnFreeCursorEnter -= OnEnter;
            FreeCursorSettingsDef.OnFreeCursorExit -= OnExit;
        }
        
        private bool HandleInput(InputEvent ev)
        {
            var result = false;

            // The input type switch is handled before the active check. Otherwise, once the cursor
            // is off, a switch back to joystick would never reach SetFreeCursorActive.
            if (ev.Type == InputEventType.InputTypeChanged)
            {
                //Change between mouse and controller
                SetFreeCursorActive(ev.InputType == InputType.Joystick);
            }

            // When the free cursor is inactive, every other event is left unconsumed and no click
            // or hover processing runs.
            if (IsFreeCursorActive() == false)
            {
                return result;
            }


            if (ev.Type == InputEventType.AxisUpdate)
            {
                //something for joystick and dpads for the control:
                if (ev.Name == "Joystick Free Cursor Horizontal")
                {
                    // The horizontal axis is only stored here. Movement is applied when the
                    // vertical axis event arrives, so horizontal motion depends on a vertical
                    // event following it. If the vertical event comes first, it uses the previous
                    // horizontal value.
                    _horizontalValue = ev.AxisValue;
                    result = true;
                    
                }
                else if (ev.Name == "Joystick Free Cursor Vertical")
                {
                    //resistance threshhold controls the cursors acceleration
                    //because the components break the movement down into x and y movement 
                    //we need to apply the calculation differently to the horizontal and vertical
                    //axis updates. This calculation takes into account both x and
                    //y acceleration when the cursor decelartes 
                    if (ControllerSettings.ResistanceThreshhold * ControllerSettings.ResistanceThreshhold <
                        ev.AxisValue * ev.AxisValue + _horizontalValue * _horizontalValue)
                    {
                        // Above the resistance threshold the stick moves at full NormalSpeed and
                        // ignores the hover multiplier. The check compares squared lengths, which
                        // avoids a square root. For example, with a threshold of 0.5 a stick at
                        // (0.6, 0) gives 0.25 < 0.36, so it moves at full speed.
                        HandleControllerMovement(
                            _horizontalValue * _time.Delta * ControllerSettings.NormalSpeed,
                            ev.AxisValue * _time.Delta * ControllerSettings.NormalSpeed);
                    }
                    else
                    {
                        // At or below the threshold the hover multiplier applies. For example,
                        // with a threshold of 0.5 a stick at (0.3, 0.3) gives 0.25 < 0.18, which
                        // is false, so the speed is scaled by _hoverSpeedMult. That multiplier is
                        // 1 except between OnEnter and OnExit.
                        HandleControllerMovement(
                        _horizontalValue * _time.Delta * ControllerSettings.NormalSpeed * _hoverSpeedMult,
                        ev.AxisValue * _time.Delta * ControllerSettings.NormalSpeed * _hoverSpeedMult);
                    }

          
                    result = true;
                }
                else if (ev.Name == "Joystick Scroll UI Horizontal")
                {
                    if (ev.AxisValue != 0 && _currentSliderObject != null)
                    {
                        // Each axis event moves the slider 0.05 against the stick's sign. For
                        // example, an axis value of 1 lowers the value by 0.05. Unity's Slider
                        // clamps the result to its min and max.
                        _currentSliderObject.value += -1 * ev.AxisValue * 0.05f;
                    }
                }
            }
            else if (ev.Type == InputEventType.Pressed)
            {
                if (ev.Name == "Joystick DPad Left")
                {
                    ProcessDPadEvent(NavigationInput.Left);
                }
                else if (ev.Name == "Joystick DPad Right")
                {
                    ProcessDPadEvent(NavigationInput.Right);
                }
                else if (ev.Name == "Joystick DPad Up")
                {
                    ProcessDPadEvent(NavigationInput.Up);
                }
                else if (ev.Name == "Joystick DPad Down")
                {
                    ProcessDPadEvent(NavigationInput.Down);
                }
            }

            // This runs for every event that gets past the active check, axis updates included.
            // Each event therefore refreshes the raycast and the pointer enter and exit state that
            // Update reads.
            ProcessClick(ev);
            return result;
        }

        //Toggles controller over KB&M II control 
        public bool SetFreeCursorActive(bool active)
        {
            //If the settings are different, update
            if (UsingController != active)
            {
                UsingController = active;
                RefreshCursorVisibility();
            }

            if (UsingController)
            {
                // The first instance to switch to the controller keeps ActiveInstance. Another
                // instance switching on later does not replace it.
                if (ActiveInstance == null)
                {
                    ActiveInstance = this;
                }

                SwitchingToConsoleInput();
                // The last known screen position is clamped to the camera's pixel size before the
                // cursor is placed there. For example, an x of 2000 on a 1920-wide camera becomes
                // 1920.
                var view = GetView();
                if (view != null)
                {
                    var screenPoint = view.CursorScreenPos;
                    //somehow jump cursor to previous position
                    screenPoint.x = Mathf.Clamp(screenPoint.x, 0, view.Camera.pixelWidth);
                    screenPoint.y = Mathf.Clamp(screenPoint.y, 0, view.Camera.pixelHeight);
                    cursorRect.anchoredPosition = screenPoint;
                }
            }
            else
            {
                if (ActiveInstance == this)
                {
                    ActiveInstance = null;
                }

                SwitchingToMouseInput();
            }

            return true;
        }

        //is any selectable object active? can we do something?
        public bool IsSelectableUnderTheCursor()
        {
            return _currentHoveredObject != null;
        }

        /// <summary>
        /// This returns null when there is no current level, and callers treat that as the cursor
        /// being inactive.
        /// </summary>
        private static GameView GetView()
        {
            return GameUtl.CurrentLevel()?.GetComponent<GameView>();
        }
 
        //Movement function for controller input - all this stuff is for edge control - which you can modify with the offsets in the inspector
        private void HandleControllerMovement(float xMovement, float yMovement)
        {
            // A zero step also skips the edge correction, so an out-of-bounds cursor is only
            // pushed back while the stick is moving.
            if (xMovement == 0 && yMovement == 0) //Check to see if the cursor should proceed - if values are 0, don't
                return;

            //Check if the cursor is within the room boundaries
            if (boundaries.rect.Contains(boundaries.InverseTransformPoint(CursorObject.transform.position)))
            {
                cursorRect.anchoredPosition += new Vector2(xMovement, yMovement);
                if (movingCanvas != null)
                {
                    // The moving canvas shifts 2% of the cursor step in the opposite direction.
                    // For example, a step of +10 moves it by -0.2.
                    movingCanvas.anchoredPosition += new Vector2(-xMovement * 0.02f,
                        -yMovement * 0.02f);
                }
                return;
            }

            //Below are checks for each side since the above only checks if it is inside the room boundaries game object. These will check each limit for the X and Y values of the cursor and reposition them accordingly.

            //check for bounded area of the screen: left side
            if (cursorRect.anchoredPosition.x >= xMin) //Limit on X axis - left side
            {
                canMove = true;
            }
            else
            {
                canMove = false;
                // The push back is at least repositionForce, or the full overshoot if that is
                // larger. For example, with xMin -920, x at -950 and a force of 20, max(20, 30) =
                // 30 lands exactly on -920. With x at -930 the push is 20 and lands at -910,
                // inside the edge.
                var controllerMoveMultiplier = Mathf.Max(repositionForce, xMin - cursorRect.anchoredPosition.x);
                cursorRect.anchoredPosition +=
                    new Vector2(controllerMoveMultiplier, 0); //Force cursor away on X if beyond the limit
                if (movingCanvas != null)
                {
                    movingCanvas.anchoredPosition +=
                        new Vector2(-repositionForce * 0.02f, 0);
                }
            }

            //check for bounded area of the screen: right side
            if (cursorRect.anchoredPosition.x <= xMax) //Limit on X axis - right side
            {
                canMove = true;
            }
            else
            {
                canMove = false;
                var controllerMoveMultiplier = Mathf.Max(repositionForce, cursorRect.anchoredPosition.x - xMax);
                cursorRect.anchoredPosition += new Vector2(-controllerMoveMultiplier, 0);
                if (movingCanvas != null)
                {
                    movingCanvas.anchoredPosition += new Vector2(repositionForce * 0.02f, 0);
                }
            }

            //check for bounded area of the screen: bottom
            if (cursorRect.anchoredPosition.y >= yMin) //Limit on Y axis - bottom
            {
                canMove = true;
            }
            else
            {
                canMove = false;
                var controllerMoveMultiplier = Mathf.Max(repositionForce, yMin - cursorRect.anchoredPosition.y);
                cursorRect.anchoredPosition += new Vector2(0, controllerMoveMultiplier);
                if (movingCanvas != null)
                {
                    movingCanvas.anchoredPosition += new Vector2(0, -repositionForce * 0.02f);
                }
            }

            //check for bounded area of the screen: top
            if (cursorRect.anchoredPosition.y <= yMax) //Limit on Y axis - top
            {
                canMove = true;
            }
            else
            {
                canMove = false;
                var controllerMoveMultiplier = Mathf.Max(repositionForce, cursorRect.anchoredPosition.y - yMax);
                cursorRect.anchoredPosition += new Vector2(0, -controllerMoveMultiplier);
                if (movingCanvas != null)
                {
                    movingCanvas.anchoredPosition += new Vector2(0, repositionForce * 0.02f);
                }
            }

            if (canMove)
            {
                cursorRect.anchoredPosition += new Vector2(xMovement, yMovement);
                if (movingCanvas != null)
                {
                    movingCanvas.anchoredPosition += new Vector2(-xMovement * 0.02f,
                        -yMovement * 0.02f); //Optional moving the background with it!
                }
            }
        }

        /// <summary>
        /// All pointer work is driven from input events and Update, so the EventSystem's per-frame
        /// Process call does nothing here.
        /// </summary>
        public override void Process()
        {
        }

        private void ProcessClick(InputEvent ev)
        {
            if (!IsFreeCursorActive())
            {
                return;
            }

            var screenVec = cursorObject.transform.position;
            var cursorCanvasPos = GetView().CursorScreenPos;
            _screenVec.x = screenVec.x;
            _screenVec.y = screenVec.y;
            _pointer.position = _screenVec;
            eventSystem.RaycastAll(_pointer, m_RaycastResultCache);

            var pointerRaycast = FindFirstRaycast(m_RaycastResultCache);
            _pointer.pointerCurrentRaycast = pointerRaycast;

            // ProcessMove sends enter and exit events and fills _pointer.hovered and pointerEnter,
            // which Update reads on the next frame.
            ProcessMove(_pointer);
            
            _pointer.clickCount = 0;
            if (ev.Name == "Select")
            {
                // The click fires on release. Only the click handler is executed, with no pointer
                // down or up events.
                if (ev.Type == InputEventType.Released)
                {
                    _pointer.pressPosition = screenVec;
                    _pointer.clickTime = Time.unscaledTime;
                    _pointer.pointerPressRaycast = pointerRaycast;
                    _pointer.clickCount = 1;
                    _pointer.eligibleForClick = true;

                    // When the raycast hits nothing, no click is sent and the raw press target is
                    // cleared.
                    if (m_RaycastResultCache.Count > 0)
                    {
                        _pointer.selectedObject = pointerRaycast.gameObject;

                        _pointer.pointerPress =
                            ExecuteEvents.ExecuteHierarchy(pointerRaycast.gameObject,
                                _pointer, ExecuteEvents.pointerClickHandler);
                        _pointer.rawPointerPress = pointerRaycast.gameObject;
                    }
                    else
                    {
                        _pointer.rawPointerPress = null;
                    }
                }
            }
            else
            {
                _pointer.clickCount = 0;
                _pointer.eligibleForClick = false;
                _pointer.pointerPress = null;
                _pointer.rawPointerPress = null;
            }
        }

        private void Update()
        {
            Level level = GameUtl.CurrentLevel();
            // Hover tracking runs only while the level is in the Playing state.
            if (level == null || level.CurrentState != Level.State.Playing)
            {
                return;
            }
            if (IsFreeCursorActive() == false)
            {
                return;
            }
            // A world-space hover forces the hover animation and skips the UI scan. The navigation
            // holder and slider keep their previous values.
            if (CurrentWorldSpaceInteractableHover != null)
            {
                HoverIn();
                return;
            }

            bool isCurrentObjectInteractable = false;

            //Get the object that the evidence cursor is currently pointing to and check to see if it's a clickable element.
            var currentlyHoveredObjects =
                _pointer.hovered.Where(a => a != null);
            if (_pointer.pointerEnter != null || currentlyHoveredObjects.Any())
            {   //This if statement checks for the hover-effect when the cursor passes over clickable objects.
                
                if (_pointer.pointerEnter == null || _pointer.pointerEnter
                    .GetComponent<Button>() == null)
                {
                    // If several hovered objects carry a Button, the last one in the list becomes
                    // the hovered object.
                    foreach (var o in currentlyHoveredObjects)
                    {
                        if (o.GetComponent<Button>() == null)
                        {
                            continue;
                        }

                        //This is how to target a specific button whether that's in the inspector if it's on the obj, or getcomponent by tag search etc.
                        _currentHoveredObject = o.GetComponent<Button>();
                        isCurrentObjectInteractable = _currentHoveredObject.interactable;
                    }
                }
                else
                {
                    _currentHoveredObject =
                        _pointer.pointerEnter.GetComponent<Button>();
                    isCurrentObjectInteractable = _currentHoveredObject.interactable;
                }
            }

            // The navigation holder and slider are cleared only when nothing is hovered. If the
            // hovered objects carry neither, the previous ones are kept.
            if (currentlyHoveredObjects.Any())
            {
                foreach (var o in currentlyHoveredObjects)
                {
                    if (o.GetComponent<UINavigationalElementsHolder>() != null)
                    {
                        _navigationHolder = o.GetComponent<UINavigationalElementsHolder>();
                    }

                    if (o.GetComponent<Slider>() != null)
                    {
                        _currentSliderObject = o.GetComponent<Slider>();
                    }
                }
            }
            else
            {
                _navigationHolder = null;
                _currentSliderObject = null;
            }

            if (isCurrentObjectInteractable)
            {
                HoverIn();
                return;
            }

            HoverOut();
        }

        //Not to be confused with "ForceUpdateRectTransform" which is different. Thsis is for the Force Cursor Position function
        private void LateUpdate()
        {
            // Snapping waits for two LateUpdates. The first one in which the object is active with
            // a positive size sets _forceNextFrame, and the next one snaps. On the second frame
            // the snap happens without checking activity or size again.
            if (_queryForceSnappingWhenObjectIsVisible && _snapObject != null)
            {
                RectTransform rectTransform = _snapObject.GetComponent<RectTransform>();
                // This forces rect values to be current this frame before size is read. Note that
                // sizeDelta equals the actual size only when the anchors coincide.
                rectTransform.ForceUpdateRectTransforms();
                var width = rectTransform.sizeDelta.x * rectTransform.localScale.x;
                var height = rectTransform.sizeDelta.y * rectTransform.localScale.y;

                if (_forceNextFrame)
                {
                    SnapCursorToPosition(_snapObject);
                }
                else if (_snapObject.gameObject.activeSelf && _snapObject.gameObject.activeInHierarchy &&
                         width > 0 && height > 0)
                {
                    //we have to wait an extra frame after it is active to allow content size fitters and layout 
                    //controllers to adjust to the correct sizes and re-draw the object and stuff.
                    _forceNextFrame = true;
                }
            }
        }

        private void ProcessDPadEvent(NavigationInput dpadInput)
        {
            // D-pad navigation starts from the hovered object, so it does nothing until the cursor
            // is over or snapped to a Selectable.
            if (_currentHoveredObject == null)
            {
                return;
            }

            var isDirectionHorizontal = dpadInput == NavigationInput.Left || dpadInput == NavigationInput.Right;
            var isDirectionVertical = dpadInput == NavigationInput.Up || dpadInput == NavigationInput.Down;

            Selectable selectableObject = null;
            //try getting the default navigation behavior
            if (dpadInput == NavigationInput.Up)
            {
                selectableObject = _currentHoveredObject.FindSelectableOnUp();
            }
            else if (dpadInput == NavigationInput.Down)
            {
                selectableObject = _currentHoveredObject.FindSelectableOnDown();
            }
            else if (dpadInput == NavigationInput.Left)
            {
                selectableObject = _currentHoveredObject.FindSelectableOnLeft();
            }
            else if (dpadInput == NavigationInput.Right)
            {
                selectableObject = _currentHoveredObject.FindSelectableOnRight();
            }


            //if this is a navigational holder, try getting the element in its mode.
            if (_navigationHolder != null && _navigationHolder.NavigationMode == NavigationHolderMode.Grid)
            {
                if (dpadInput == NavigationInput.Up)
                {
                    selectableObject = _navigationHolder.GetOrthogonalVerticalElementInGrid(_currentHoveredObject, true);
                }
                else if (dpadInput == NavigationInput.Down)
                {
                    selectableObject = _navigationHolder.GetOrthogonalVerticalElementInGrid(_currentHoveredObject, false);
                }
                else if (dpadInput == NavigationInput.Left)
                {
                    selectableObject = _navigationHolder.GetOrthogonalHorizontalElementInGrid(_currentHoveredObject, true);
                }
                else if (dpadInput == NavigationInput.Right)
                {
                    selectableObject = _navigationHolder.GetOrthogonalHorizontalElementInGrid(_currentHoveredObject, false);
                }
            }
            else if (_navigationHolder != null && !_navigationHolder.Contains(selectableObject))
            {
                if (_navigationHolder.NavigationMode == NavigationHolderMode.Horizontal)
                {
                    if (isDirectionHorizontal)
                    {
                        selectableObject = null;
                    }
                }
                else if (_navigationHolder.NavigationMode == NavigationHolderMode.Vertical)
                {
                    if (isDirectionVertical)
                    {
                        selectableObject = null;
                    }
                }
                else if (_navigationHolder.NavigationMode == NavigationHolderMode.Dynamic)
                {
                    selectableObject = null;
                }
            }

            // When no target is left, the selection wraps. Left and Up go to the holder's last
            // element, and Right and Down go to its first. For example, pressing Right on the last
            // item jumps to the first.
            if (selectableObject == null && _navigationHolder != null)
            {
                //we got out of the parent navigation holder, ( just go to one of its ends.)
                if (dpadInput == NavigationInput.Left)
                {
                    selectableObject = _navigationHolder.GetLastSelectable()  ;
                }
                else if (dpadInput == NavigationInput.Right)
                {
                    selectableObject = _navigationHolder.GetFirstSelectable();
                }
                else if (dpadInput == NavigationInput.Up)
                {
                    selectableObject = _navigationHolder.GetLastSelectable();
                }
                else if (dpadInput == NavigationInput.Down)
                {
                    selectableObject = _navigationHolder.GetFirstSelectable();
                }

            }

            if (selectableObject != null)
            {
                // Only left and right overflow of the viewport is checked. If the target is off
                // screen, the scroll starts and the cursor snaps only when the scroll routine
                // finishes.
                if (_navigationHolder != null && _navigationHolder.ScrollController != null)
                {
                    var nextRectTransform = selectableObject.GetComponent<RectTransform>();
                    // A target without a RectTransform leaves the cursor where it is in this
                    // branch.
                    if (nextRectTransform != null)
                    {
                        var right = false;
                        var left = false;
                        _navigationHolder.ScrollController.IsElementInsideViewport(nextRectTransform, out left, out right);
                        if (right || left)
                        {
                            _navigationHolder.ScrollController.ScrollToElement(nextRectTransform);
                            _navigationHolder.ScrollController.ScrollRoutineFinish -= ScrollToElementSnap;
                            _navigationHolder.ScrollController.ScrollRoutineFinish += ScrollToElementSnap;
                            _snapToObjectCoroutineResult = selectableObject;

                            return;
                        }
                        _cursorEventSystem.SetSelectedGameObject(selectableObject.gameObject);
                        // The cursor jumps to the target's pivot position and the cursor
                        // EventSystem selects it.
                        cursorRect.transform.position = selectableObject.transform.position;

                    }

                }
                else
                {
                    _cursorEventSystem.SetSelectedGameObject(selectableObject.gameObject);
                    cursorRect.transform.position = selectableObject.transform.position;
                }
            }
        }
        private void ScrollToElementSnap()
        {
            // The handler unsubscribes itself first, so each scroll snaps only once.
            _navigationHolder.ScrollController.ScrollRoutineFinish -= ScrollToElementSnap;

            _cursorEventSystem.SetSelectedGameObject(_snapToObjectCoroutineResult.gameObject);
            cursorRect.transform.position = _snapToObjectCoroutineResult.transform.position;
            _snapToObjectCoroutineResult = null;
        }
   
        private IEnumerator resetButton(GameObject point) {

        yield return new WaitForSeconds(0f);
        point.transform.parent.gameObject.SetActive(true);
    }

        /////////////////////////////Below are control scripts for animating the cursor from default to pointer and vice versa when hovering over clickable objects
        

        //If the cursor is active:
        public void HoverIn()
        {
            CursorAnimator?.SetBool("IsHovering", true);
        }

        //Normal mode
        public void HoverOut()
        {
            CursorAnimator?.SetBool("IsHovering", false);
        }

        //Controller mode
        public void SwitchingToConsoleInput()
        {
            // The cursor's EventSystem sits on this GameObject. It and mouseEventSystem are
            // toggled in opposite directions so that only one drives the UI.
            _cursorEventSystem = GetComponent<EventSystem>();
            if (_cursorEventSystem != null)
            {
                _cursorEventSystem.enabled = true;
            }

            // These are static events, so the handlers stay attached across instances until
            // SwitchingToMouseInput or OnDestroy removes them.
            FreeCursorSettingsDef.OnFreeCursorEnter += OnEnter;
            FreeCursorSettingsDef.OnFreeCursorExit += OnExit;

            if (mouseEventSystem != null)
            {
                mouseEventSystem.enabled = false;
            }
        }

        //Mouse mode:
        public void SwitchingToMouseInput()
        {
            _cursorEventSystem = GetComponent<EventSystem>();
            if (_cursorEventSystem != null)
            {
                _cursorEventSystem.enabled = false;
            }


            FreeCursorSettingsDef.OnFreeCursorEnter -= OnEnter;
            FreeCursorSettingsDef.OnFreeCursorExit -= OnExit;

            if (mouseEventSystem != null)
            {
                mouseEventSystem.enabled = true;
            }
        }

        /// <summary>
        /// The snap is deferred to LateUpdate until the object is active and laid out.
        /// </summary>
        public void ForceCursorPosition(Selectable selectableObject)
        {
            _snapObject = selectableObject;
            _queryForceSnappingWhenObjectIsVisible = true;
        }

        private void SnapCursorToPosition(Selectable selectableObject)
        {
            _cursorEventSystem.SetSelectedGameObject(selectableObject.gameObject);
            cursorRect.transform.position = selectableObject.transform.position;
            // Setting the hovered object lets the d-pad navigate from the snapped target right
            // away.
            _currentHoveredObject = selectableObject;
            _queryForceSnappingWhenObjectIsVisible = false;
            _snapObject = null;
            _forceNextFrame = false;
        }

        private void OnEnter(FreeCursorResistanceElement caller)
        {
            // The hover multiplier only takes effect on the below-threshold movement path.
            _hoverSpeedMult = ControllerSettings.HoverSpeedMultiplier;
            HoverIn();
            _currentHoveredObject = caller.gameObject.GetComponent<Selectable>();
            Debug.Log("free cursor entered:" + caller.gameObject + ", " + "new speed is " + (ControllerSettings.NormalSpeed * _hoverSpeedMult) + "; " + "current hover object: " + _currentHoveredObject + "; " + "current nav holder: " + _navigationHolder);
        }

        private void OnExit(FreeCursorResistanceElement caller)
        {
            _hoverSpeedMult = 1f;
            HoverOut();
            _currentHoveredObject = null;
            // Leaving a resistance element clears both the hovered object and the selection, so
            // the d-pad does nothing until another element is entered.
            _cursorEventSystem.SetSelectedGameObject(null);
            
            Debug.Log("free cursor exited:" + caller.gameObject + ", " + "new speed is " + (ControllerSettings.NormalSpeed * _hoverSpeedMult) + "; " + "current hover object: " + _currentHoveredObject + "; " + "current nav holder: " + _navigationHolder);
        }
    }
}
