/*
 * Turns raw Unity input into named action events every frame. SetInputSets and
 * RequestOverrideInputSet choose which InputMap actions are active, and ChangeInput rebuilds the
 * per-axis, per-key and per-action state for them, carrying over values for keys still in use.
 * Each Update samples axes first, then keys (trigger keys read their axis), then axis actions. It
 * then builds a Pressed, Released or AxisUpdate event for each action and passes it to the
 * override handler list when that list is non-empty, otherwise to the normal list, stopping at the
 * first handler that returns true. Requested override sets are applied only at the end of Update,
 * after that frame's events are sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.UI;
using Base.Utils;
using UnityEngine;

namespace Base.Input
{
    /// <summary>
    /// A negative execution order makes Unity run this component's Update before components at the
    /// default order 0, so their Update sees input already sampled and dispatched this frame.
    /// </summary>
    [DefaultExecutionOrder(-100)]
    public sealed class InputController : MonoBehaviour
    {

        /// <summary>
        /// A positive per-key override wins; zero or a negative value falls back to the map-wide
        /// value. For example, an override of 0 with the map default of 0.3 gives 0.3.
        /// </summary>
        public float AxisDeadZone(InputKey key)
        {
            if (key.DeadzoneOverride > 0f)
            {
                return key.DeadzoneOverride;
            }

            return InputMap.AxisDeadZone;
        }

        public InputType InputType { get; private set; }

        /// <summary>
        /// Handlers are called only while the counter is exactly zero, so each
        /// IncDisableHandlersCalling needs a matching DecDisableHandlersCalling. A surplus Dec
        /// drives the count negative, which also blocks handlers.
        /// </summary>
        public bool CallHandlers => _callHandlersRefCount == 0;

        /// <summary>
        /// Invoked by SetGamepadSettings and SetCameraSettings after the option is stored. The Init
        /// methods do not invoke it.
        /// </summary>
        public Action OnInputControllerSettingsChanged;
        /// <summary>
        /// Base sets, used whenever _overrideInputSets is empty.
        /// </summary>
        private InputSetDef[] _inputSets = Array.Empty<InputSetDef>();
        /// <summary>
        /// When non-empty, these sets replace the base sets as the source of active actions.
        /// </summary>
        private InputSetDef[] _overrideInputSets = Array.Empty<InputSetDef>();

        public InputMapDef InputMap;

        public InputDisplayDef InputDisplay;
        /// <summary>
        /// Receives events only while OverrideEventHandlers is empty.
        /// </summary>
        public PrioritizedList<HandlerMethod> EventHandlers { get; } = new PrioritizedList<HandlerMethod>();
        public PrioritizedList<HandlerMethod> OverrideEventHandlers { get; } = new PrioritizedList<HandlerMethod>();

        private int _callHandlersRefCount;
        /// <summary>
        /// Version of the handler list copied into _eventHandlersCallList. A value of -1 forces the
        /// next RiseEvent to rebuild the copy.
        /// </summary>
        private int _lastEventHandlersVersion = -1;
        /// <summary>
        /// Handlers are called from this copy, which is refreshed only when the list's Version
        /// differs from the one recorded.
        /// </summary>
        private readonly List<HandlerMethod> _eventHandlersCallList = new List<HandlerMethod>();

        [Tooltip("Controlled from settings")]
        public bool IsGamepadOptionEnabled;

        [Tooltip("Used for BB5 to lock gamepads")]
        public bool IsGamepadSupported;

        /// <summary>
        /// Both the user option and the platform flag must be on. Otherwise DispatchEvent drops
        /// joystick events.
        /// </summary>
        public bool IsGamepadEnabled => IsGamepadOptionEnabled && IsGamepadSupported;

        public bool IsFreeCameraRotationEnabled;

        /// <summary>
        /// Maps a chord to the difference chords found in InitSuperChords. While any difference is
        /// fully held, the chord is suppressed.
        /// </summary>
        private readonly Utils.MultiDictionary<InputChord, InputChord> _superChords = new Utils.MultiDictionary<InputChord, InputChord>();

        /// <summary>
        /// Pending override request. It is applied at the end of the next Update that gets past its
        /// early return, so the last request made before then wins.
        /// </summary>
        private InputSetDef[] _requestedOverrides = Array.Empty<InputSetDef>();
        private bool _requestOverrideInput;

        /// <summary>
        /// Set by ChangeInput and not reset by ClearInputSets.
        /// </summary>
        public bool IsInputSetLoaded;

        // ReSharper disable once InconsistentNaming
        private ILookup<string, InputAction> _actions;
        /// <summary>
        /// Actions in set order, as used for dispatch. An action named by several sets appears once
        /// per set.
        /// </summary>
        private List<InputAction> _actionList;
        private List<AxisValue> _axisValues = new List<AxisValue>();
        private List<ActionAxisValue> _actionAxisValues;
        /// <summary>
        /// Keyed by InputKey, so lookups and the Distinct in ChangeInput depend on InputKey
        /// equality.
        /// </summary>
        private Dictionary<InputKey, KeyValue> _keyValues;
        private List<KeyValue> _keyValuesList;

        /// <summary>
        /// Method groups are converted to delegates once here, because converting them on each
        /// per-frame call would allocate a new delegate every time.
        /// </summary>
        private readonly Func<InputKey, InputType> _isHeldKey;
        private readonly Func<InputKey, InputType> _heldOrJustReleasedKey;
        private readonly Func<InputChord, InputType> _isHeld;
        private readonly Func<InputChord, InputType> _isJustPressed;
        private readonly Func<InputChord, InputType> _isJustReleased;

        /// <summary>
        /// SetInputType activates only the handle that matches the current input type. The keyboard
        /// handle is created with the visibility flag on and the joystick handle with it off.
        /// </summary>
        private CursorHandle _keyboardCursorHandle = new CursorHandle(CursorLockMode.None, true, 150);
        private CursorHandle _joystickCursorHandle = new CursorHandle(CursorLockMode.None, false, 150);

        /// <summary>
        /// For a joystick this is the free cursor object's transform position; for keyboard/mouse
        /// it is the mouse position in screen pixels; for any other type it is zero.
        /// </summary>
        public Vector3 CursorPosition
        {
            get
            {
                if (InputType == InputType.Joystick)
                {
                    return GameUtl.GetFreeCursorController().CursorObject.transform.position;
                }

                if (InputType == InputType.KeyboardMouse)
                {
                    return UnityEngine.Input.mousePosition;
                }

                return Vector3.zero;
            }
        }

        private OptionsComponent _optionsComponent;
        
        /// <summary>
        /// Fetched on first use and cached.
        /// </summary>
        public OptionsComponent OptionsComponent => _optionsComponent ??= GameUtl.GameComponent<OptionsComponent>();
        
        public NamedValueStore GameOptions => OptionsComponent.Options;

        public InputController()
        {
            _isHeldKey = IsHeld;
            _heldOrJustReleasedKey = HeldOrJustReleased;
            _isHeld = IsHeld;
            _isJustPressed = IsJustPressed;
            _isJustReleased = IsJustReleased;
        }

        /// <summary>
        /// Only empties the arrays; key, axis and action state is not rebuilt. Update then returns
        /// early until new sets are given.
        /// </summary>
        public void ClearInputSets()
        {
            _inputSets = new InputSetDef[0];
            _overrideInputSets = new InputSetDef[0];
        }

        /// <summary>
        /// Reads the stored option (default true) and writes it back, so the default is persisted
        /// on first run.
        /// </summary>
        public void InitGamepadSettings()
        {
            bool isGamepadEnabled = GameOptions.Get<bool>("IsGamepadEnabled", true);
            
            // default value to save
            GameOptions.Set<bool>("IsGamepadEnabled", isGamepadEnabled);

            IsGamepadOptionEnabled = isGamepadEnabled;
        }

        /// <summary>
        /// Same pattern as InitGamepadSettings, with a default of false.
        /// </summary>
        public void InitCameraRotationSettings()
        {
            bool isFreeCameraRotationEnabled = GameOptions.Get<bool>("IsFreeCameraRotationEnabled", false);

            GameOptions.Set<bool>("IsFreeCameraRotationEnabled", isFreeCameraRotationEnabled);

            IsFreeCameraRotationEnabled = isFreeCameraRotationEnabled;
        }
        
        public void SetGamepadSettings(bool isGamepadEnabled)
        {
            GameOptions.Set<bool>("IsGamepadEnabled", isGamepadEnabled);

            IsGamepadOptionEnabled = isGamepadEnabled;
            
            if (OnInputControllerSettingsChanged != null)
            {
                OnInputControllerSettingsChanged();
            }
        }

        public void SetCameraSettings(bool freeCameraRotationEnabled)
        {
            GameOptions.Set<bool>("IsFreeCameraRotationEnabled", freeCameraRotationEnabled);

            IsFreeCameraRotationEnabled = freeCameraRotationEnabled;
            
            if (OnInputControllerSettingsChanged != null)
            {
                OnInputControllerSettingsChanged();
            }
        }
        
        /// <summary>
        /// Rebuilds state immediately only when no override is active. Otherwise the new base sets
        /// take effect when the override is cleared.
        /// </summary>
        public void SetInputSets(params InputSetDef[] inputSets)
        {
            _inputSets = inputSets;

            if (_overrideInputSets.Length == 0)
            {
                ChangeInput(_inputSets);
            }
        }

        /// <summary>
        /// Deferred: SetOverrideInputSets runs at the end of Update, so events for the current
        /// frame still use the old actions.
        /// </summary>
        public void RequestOverrideInputSet(params InputSetDef[] overrideInputSets)
        {
            _requestedOverrides = overrideInputSets;
            _requestOverrideInput = true;
        }

        /// <summary>
        /// Requests an empty override, which restores the base sets when applied.
        /// </summary>
        public void ClearOverrideInputSet()
        {
            RequestOverrideInputSet(Array.Empty<InputSetDef>());
        }
        
        /// <summary>
        /// Three cases. Removing an active override rebuilds from the base sets; a non-empty
        /// override rebuilds from it; empty replacing empty rebuilds nothing. The handler version
        /// is reset in every case so the call list is copied again.
        /// </summary>
        private void SetOverrideInputSets(params InputSetDef[] overrideInputSets)
        {
            if (_overrideInputSets.Length != 0 && overrideInputSets.Length == 0)
            {
                ChangeInput(_inputSets);
            }
            else if (overrideInputSets.Length != 0)
            {
                ChangeInput(overrideInputSets);
            }

            _overrideInputSets = overrideInputSets;
            _lastEventHandlersVersion = -1;

            _requestedOverrides = Array.Empty<InputSetDef>();
            _requestOverrideInput = false;
        }
        
        /// <summary>
        /// Builds, in order, axis values, then key values, then action axes, because each step's
        /// constructors read the previous step's state. Trigger keys get both an AxisValue and a
        /// KeyValue.
        /// </summary>
        private void ChangeInput(params InputSetDef[] inputSets)
        {
            List<InputAction> actions = inputSets
                .SelectMany(set => set.ActionNames)
                .Select(actionName => InputMap.GetAction(actionName))
                .ToList();

            List<InputKey> keys = actions
                .SelectMany(action => action.Chords, (action, chord) => new { action, chord })
                .SelectMany(a => a.chord.Keys, (a, key) => key)
                .Distinct()
                .ToList();

            IEnumerable<string> axisNames = keys
                .Where(key => key.InputSource == InputSource.AxisTriggerPositive
                              || key.InputSource == InputSource.AxisTriggerNegative
                              || key.InputSource == InputSource.Axis)
                .Select(key => key.Name);

            // Previous entries are passed in by name, so an axis still in use keeps its Value and
            // LastValue across the switch.
            List<AxisValue> prevAxisValues = _axisValues ?? new List<AxisValue>();
            _axisValues = axisNames
                .Select(n => new AxisValue(n, GetAxisRaw(n, prevAxisValues)))
                .ToList();

            IEnumerable<InputKey> binaryKeys = keys
                .Where(key =>
                    key.InputSource == InputSource.KeyCode
                    || key.InputSource == InputSource.AxisTriggerNegative
                    || key.InputSource == InputSource.AxisTriggerPositive);

            Dictionary<InputKey, KeyValue> prevKeyValues = _keyValues ?? new Dictionary<InputKey, KeyValue>();
            // KeyValue's constructor looks up its AxisRaw through _axisValues, so the new axis
            // list must already be assigned. Reusing the previous KeyValue keeps a held key from
            // reporting a fresh press after the switch.
            _keyValuesList = binaryKeys
                .Select(k => new KeyValue(k, GetKeyRaw(k, prevKeyValues), this)).ToList();

            _keyValues = _keyValuesList.ToDictionary(k => k.Key);

            // ActionAxisValue's constructor calls GetAxis, which reads _keyValues and _axisValues,
            // so both must be rebuilt first.
            _actionAxisValues = actions
                .Where(a => a.IsAxis)
                .Select(a => new ActionAxisValue(a, this))
                .ToList();

            IsInputSetLoaded = true;

            // Lookup by name ignores case, unlike the == comparisons in InputMapDef.GetAction and
            // GetAxis(string).
            _actions = actions
                .ToLookup(a => a.Name, a => a, StringComparer.OrdinalIgnoreCase);
            _actionList = actions;

            // Runs last because it reads _actionList.
            InitSuperChords();
        }

        /// <summary>
        /// Sorts all chords, then calls DifferenceWithSuperSet for each pair (i, j) with i &lt; j.
        /// A non-null result is stored under the earlier chord, so which chord gets an entry
        /// depends on InputChord's sort order. Cost grows with the square of the chord count on
        /// each set change.
        /// </summary>
        private void InitSuperChords()
        {
            List<InputChord> allChords = _actionList.SelectMany(a => a.Chords).ToList();
            allChords.Sort();

            _superChords.Clear();

            for (int i = 0; i < allChords.Count; i++)
            {
                InputChord c1 = allChords[i];
                for (int j = i + 1; j < allChords.Count; j++)
                {
                    InputChord c2 = allChords[j];
                    InputChord difference = c1.DifferenceWithSuperSet(c2);
                    if (difference != null)
                    {
                        _superChords.Add(c1, difference);
                    }
                }
            }
        }

        private InputAction GetAction(string name)
        {
            // Null before the first ChangeInput. A missing name yields an empty group from the
            // lookup, so FirstOrDefault returns null.
            return _actions?[name].FirstOrDefault();
        }

        /// <summary>
        /// Exact-name linear search. Returns null when no entry matches.
        /// </summary>
        private static AxisValue GetAxisRaw(string name, List<AxisValue> axisValues)
        {
            for (int a = 0; a < axisValues.Count; a++)
            {
                if (axisValues[a].Name == name)
                {
                    return axisValues[a];
                }
            }

            return null;
        }

        private AxisValue GetAxisRaw(string name)
        {
            return GetAxisRaw(name, _axisValues);
        }

        private static KeyValue GetKeyRaw(InputKey key, Dictionary<InputKey, KeyValue> keyValues)
        {
            // Leaves keyValue null when the key is absent.
            keyValues.TryGetValue(key, out KeyValue keyValue);
            return keyValue;
        }

        private KeyValue GetKeyRaw(InputKey key)
        {
            // The indexer throws KeyNotFoundException for a key that is not in the current sets.
            return _keyValues[key];
        }

        /// <summary>
        /// Pressed/not-pressed state of one binary key for the current and previous frame. Trigger
        /// keys derive it from their axis.
        /// </summary>
        public class KeyValue
        {
            public readonly InputKey Key;
            public bool LastValue;
            public bool Value;
            public readonly AxisValue AxisRaw;

            /// <summary>
            /// A new key samples the current state into both fields, so it cannot report a press or
            /// release on its first frame.
            /// </summary>
            public KeyValue(InputKey key, KeyValue prev, InputController input)
            {
                Key = key;
                if (key.InputSource != InputSource.KeyCode)
                {
                    AxisRaw = input.GetAxisRaw(key.Name);
                }

                if (prev != null)
                {
                    LastValue = prev.LastValue;
                    Value = prev.Value;
                }
                else
                {
                    LastValue = Value = GetValue(input);
                }
            }

            public void Update(InputController input)
            {
                LastValue = Value;
                Value = GetValue(input);
            }

            /// <summary>
            /// A trigger is held only when the key's axis value is strictly above the dead zone:
            /// with a dead zone of 0.3, 0.3 is not held and 0.31 is. Plain Axis keys are never
            /// added to the key list, so the throw is not reached from ChangeInput.
            /// </summary>
            private bool GetValue(InputController input)
            {
                switch (Key.InputSource)
                {
                    case InputSource.KeyCode: return UnityEngine.Input.GetKey(Key.Name);
                    case InputSource.AxisTriggerPositive:
                    case InputSource.AxisTriggerNegative:
                        return Key.GetAxisValue(AxisRaw.Value) > input.AxisDeadZone(Key);
                }

                throw new NotImplementedException("InputController KeyValue Unhandled key input source");
            }
        }


        /// <summary>
        /// Raw value of one named axis for the current and previous frame.
        /// </summary>
        public class AxisValue
        {
            public readonly string Name;
            public float LastValue;
            public float Value;

            public AxisValue(string name, AxisValue prev)
            {
                Name = name;

                if (prev != null)
                {
                    LastValue = prev.LastValue;
                    Value = prev.Value;
                }
                else
                {
                    LastValue = Value = GetValue(Name);
                }
            }

            public void Update()
            {
                LastValue = Value;
                Value = GetValue(Name);
            }

            /// <summary>
            /// Names starting with "mousepos" and ending in x or y read mouse screen coordinates;
            /// for example "MousePosX" gives mousePosition.x. Any other name, including a
            /// "mousepos" name without that ending, goes to Input.GetAxis.
            /// </summary>
            private static float GetValue(string name)
            {
                if (name.StartsWith("mousepos", StringComparison.OrdinalIgnoreCase))
                {
                    if (name.EndsWith("x", StringComparison.OrdinalIgnoreCase))
                    {
                        return UnityEngine.Input.mousePosition.x;
                    }

                    if (name.EndsWith("y", StringComparison.OrdinalIgnoreCase))
                    {
                        return UnityEngine.Input.mousePosition.y;
                    }
                }

                return UnityEngine.Input.GetAxis(name);
            }
        }

        /// <summary>
        /// Resolved value and input type of one axis action, kept with the previous frame's values
        /// so PrepareAxisEvent can detect a change.
        /// </summary>
        public class ActionAxisValue
        {
            public readonly InputAction InputAction;
            public float Value;
            public float LastValue;
            public InputType InputType;
            public InputType LastInputType;

            public ActionAxisValue(InputAction action, InputController controller)
            {
                InputAction = action;
                Value = controller.GetAxis(InputAction, out InputType);
                LastValue = Value;
                LastInputType = InputType;
            }

            public void Update(InputController controller)
            {
                LastValue = Value;
                LastInputType = InputType;
                Value = controller.GetAxis(InputAction, out InputType);
            }
        }

        /// <summary>
        /// Must run after UpdateAxisValues and UpdateKeyValues so GetAxis reads this frame's
        /// values.
        /// </summary>
        private void UpdateActionAxes()
        {
            for (int i = 0; i < _actionAxisValues.Count; i++)
            {
                _actionAxisValues[i].Update(this);
            }
        }

        private float GetAxis(InputKey key, ref InputType type)
        {
            // Merges the axis device into the type already gathered from the chord's other keys.
            type |= InputTypeFromName(key.Name);

            float axis = GetAxisRaw(key.Name).Value;
            
            // Values within the dead zone become 0. With 0.3, a reading of 0.25 gives 0 and -0.5
            // stays -0.5.
            if (Mathf.Abs(axis) <= AxisDeadZone(key))
            {
                axis = 0;
            }

            return axis;
        }

        private float GetAxis(InputChord chord, out InputType type)
        {
            // Every key except the last must be held, without super-chord suppression. For a
            // one-key chord the count is 0, and AllActive returns the last key's type instead of
            // None, so the axis is still read.
            type = IsHeld(chord, chord.Keys.Length - 1, false);
            if (type == InputType.None)
            {
                return 0;
            }

            return GetAxis(chord.KeysLast(), ref type);
        }

        /// <summary>
        /// The first chord with a non-zero value wins. When all are zero, type is left as the last
        /// chord set it.
        /// </summary>
        private float GetAxis(InputAction action, out InputType type)
        {
            type = InputType.None;
            for (int i = 0; i < action.Chords.Length; i++)
            {
                float value = GetAxis(action.Chords[i], out type);
                if (value != 0)
                {
                    return value;
                }
            }

            return 0;
        }

        /// <summary>
        /// Case-sensitive linear search over axis actions only. Returns 0 for an unknown or
        /// non-axis name.
        /// </summary>
        public float GetAxis(string actionName)
        {
            for (int i = 0; i < _actionAxisValues.Count; i++)
            {
                ActionAxisValue actionValue = _actionAxisValues[i];
                if (actionValue.InputAction.Name == actionName)
                {
                    return actionValue.Value;
                }
            }

            return 0;
        }

        /// <summary>
        /// Builds the action name from the ability, e.g. "Jump" gives "SetJumpAbility". Returns the
        /// last key name of that action's first chord, or an empty string when there is no such
        /// action or it has no chords.
        /// </summary>
        public string GetKeyForAbility(string abilityName)
        {
            string actionName = "Set" + abilityName + "Ability";
            foreach (InputAction action in _actionList)
            {
                if (action.Name == actionName && action.Chords.Count() > 0)
                {
                    return action.Chords[0].KeysLast().Name;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returning true consumes the event, and later handlers are not called.
        /// </summary>
        public delegate bool HandlerMethod(InputEvent ie);

        public void IncDisableHandlersCalling()
        {
            _callHandlersRefCount++;
        }

        public void DecDisableHandlersCalling()
        {
            _callHandlersRefCount--;
        }

        private InputType IsHeld(InputKey key)
        {
            // Throws through GetKeyRaw for a key outside the current sets.
            if (!GetKeyRaw(key).Value)
            {
                return InputType.None;
            }

            return InputTypeFromName(key.Name);
        }

        /// <summary>
        /// Checks only the first keyCount keys, which must all be active; their types are OR-ed
        /// together. For [Ctrl, 7] with a count of 1, only Ctrl is checked. A count of 0 starts
        /// from the last key's type so the empty prefix counts as satisfied.
        /// </summary>
        private InputType AllActive(InputChord chord, Func<InputKey, InputType> keyAction, int keyCount = -1)
        {
            if (keyCount < 0)
            {
                keyCount = chord.Keys.Length;
            }

            InputType active = keyCount > 0 ? InputType.None : InputTypeFromName(chord.KeysLast().Name);

            for (int i = 0; i < keyCount; i++)
            {
                InputKey key = chord.Keys[i];
                InputType currentActive = keyAction(key);
                if (currentActive == InputType.None)
                {
                    return InputType.None;
                }

                active |= currentActive;
            }

            return active;
        }

        /// <summary>
        /// True when any difference chord recorded for this chord is fully active under the same
        /// key test.
        /// </summary>
        private bool SuperChordActive(InputChord chord, Func<InputKey, InputType> keyAction)
        {
            List<InputChord> difference = _superChords.GetList(chord, false);
            for (int i = 0; i < difference.Count; i++)
            {
                InputType active = AllActive(difference[i], keyAction);
                if (active != InputType.None)
                {
                    return true;
                }
            }

            return false;
        }

        private InputType IsHeld(InputChord chord)
        {
            return IsHeld(chord, -1, true);
        }

        /// <summary>
        /// With a keyCount of -1, AllActive checks every key. Super-chord suppression applies only
        /// when requested and the chord itself is active.
        /// </summary>
        private InputType IsHeld(InputChord chord, int keyCount, bool checkSuperChords)
        {
            InputType active = AllActive(chord, _isHeldKey, keyCount);
            if (active == InputType.None || !checkSuperChords)
            {
                return active;
            }

            if (SuperChordActive(chord, _isHeldKey))
            {
                return InputType.None;
            }

            return active;
        }

        /// <summary>
        /// Chords are tried in array order and the first non-None result wins, so earlier chords
        /// take priority.
        /// </summary>
        private InputType FirstActive(InputAction action, Func<InputChord, InputType> chordAction)
        {
            InputType active = InputType.None;

            for (int i = 0; i < action.Chords.Length; i++)
            {
                active = chordAction(action.Chords[i]);
                if (active != InputType.None)
                {
                    break;
                }
            }

            return active;
        }

        private InputType IsHeld(InputAction action)
        {
            return FirstActive(action, _isHeld);
        }

        public bool IsHeld(string actionName)
        {
            InputAction inputAction = GetAction(actionName);
            if (inputAction == null)
            {
                return false;
            }

            return IsHeld(inputAction) != InputType.None;
        }

        private InputType IsJustPressed(InputKey key)
        {
            KeyValue keyVal = GetKeyRaw(key);
            // Rising edge: down this frame and up last frame.
            if (!keyVal.Value || keyVal.LastValue)
            {
                return InputType.None;
            }

            return InputTypeFromName(key.Name);
        }

        private InputType IsJustPressed(InputChord chord)
        {
            // Modifiers must be held, with super-chord suppression, and the last key must rise
            // this frame. Holding Ctrl and then pressing 7 fires [Ctrl, 7]; holding 7 and then
            // pressing Ctrl does not.
            InputType active = IsHeld(chord, chord.Keys.Length - 1, true);
            if (active != InputType.None)
            {
                InputType justPressedKey = IsJustPressed(chord.KeysLast());
                active = justPressedKey == InputType.None ? InputType.None : active | justPressedKey;
            }

            return active;
        }

        private InputType IsJustPressed(InputAction action)
        {
            return FirstActive(action, _isJustPressed);
        }

        public bool IsJustPressed(string actionName)
        {
            InputAction inputAction = GetAction(actionName);
            if (inputAction == null)
            {
                return false;
            }

            return IsJustPressed(inputAction) != InputType.None;
        }

        private InputType IsJustReleased(InputKey key)
        {
            KeyValue keyVal = GetKeyRaw(key);
            // Falling edge: up this frame and down last frame.
            if (keyVal.Value || !keyVal.LastValue)
            {
                return InputType.None;
            }

            return InputTypeFromName(key.Name);
        }

        // i.e. user actually pressed modifier key e.g. Ctrl + 7, then modifier is other key(Ctrl) - key(7) chord is held until both keys released
        private InputType HeldOrJustReleased(InputKey key)
        {
            // Counting a just-released modifier lets releasing Ctrl and 7 on the same frame still
            // fire the chord's release.
            InputType active = IsHeld(key);
            if (active != InputType.None)
            {
                return active;
            }

            return IsJustReleased(key);
        }

        private InputType IsJustReleased(InputChord chord, bool checkSuperChords)
        {
            // Modifiers may be held or just released. Super chords are tested with the same
            // lenient check, and the last key must have a falling edge.
            InputType active = AllActive(chord, _heldOrJustReleasedKey, chord.Keys.Length - 1);
            if (active == InputType.None)
            {
                return InputType.None;
            }

            if (checkSuperChords && SuperChordActive(chord, _heldOrJustReleasedKey))
            {
                return InputType.None;
            }

            InputType justPressedKey = IsJustReleased(chord.KeysLast());
            active = justPressedKey == InputType.None ? InputType.None : active | justPressedKey;
            return active;
        }

        private InputType IsJustReleased(InputChord chord)
        {
            return IsJustReleased(chord, true);
        }

        private InputType IsJustReleased(InputAction action)
        {
            return FirstActive(action, _isJustReleased);
        }

        public bool IsJustReleased(string actionName)
        {
            InputAction inputAction = GetAction(actionName);
            if (inputAction == null)
            {
                return false;
            }

            return IsJustReleased(inputAction) != InputType.None;
        }

        /// <summary>
        /// Runs before UpdateKeyValues because trigger keys read AxisRaw.Value.
        /// </summary>
        private void UpdateAxisValues()
        {
            for (int i = 0; i < _axisValues.Count; i++)
            {
                _axisValues[i].Update();
            }
        }

        public static InputType InputTypeFromName(string name)
        {
            // Any name starting with "joystick", ignoring case, such as "joystick button 0", is
            // Joystick. Every other name, mouse axes included, is KeyboardMouse.
            return name.StartsWith("joystick", StringComparison.OrdinalIgnoreCase) ? InputType.Joystick : InputType.KeyboardMouse;
        }

        private void UpdateKeyValues()
        {
            for (int i = 0; i < _keyValuesList.Count; i++)
            {
                _keyValuesList[i].Update(this);
            }
        }

        private void DispatchEvent(InputEvent ie)
        {
            // Handler calls are blocked while the disable counter is not zero, and joystick events
            // are dropped while gamepads are off. The override list, when non-empty, hides the
            // normal list.
            if (!CallHandlers)
            {
                return;
            }

            if (ie.InputType == InputType.Joystick && !IsGamepadEnabled)
            {
                return;
            }

            if (OverrideEventHandlers.Count > 0)
            {
                RiseEvent(OverrideEventHandlers, ie);
                return;
            }

            RiseEvent(EventHandlers, ie);
        }

        private void RiseEvent(PrioritizedList<HandlerMethod> eventHandlers, InputEvent ie)
        {
            // Both lists share one cached copy and version field.
            if (_lastEventHandlersVersion != eventHandlers.Version)
            {
                _eventHandlersCallList.Clear();
                for (int i = 0; i < eventHandlers.Count; i++)
                {
                    _eventHandlersCallList.Add(eventHandlers[i]);
                }

                _lastEventHandlersVersion = eventHandlers.Version;
            }

            foreach (HandlerMethod method in _eventHandlersCallList)
            {
                if (method(ie))
                {
                    return;
                }
            }
        }

        private void SetInputType(InputType type)
        {
            // None and an unchanged type are ignored. The change event is dispatched before
            // InputType is updated, so handlers still read the old InputType property while the
            // event carries the new one.
            if (type == InputType.None || InputType == type)
            {
                return;
            }

            // This event passes through DispatchEvent's filters too, so switching to Joystick
            // while gamepads are disabled drops the event but still changes InputType.
            var ie = new InputEvent {Type = InputEventType.InputTypeChanged, InputType = type};
            DispatchEvent(ie);

            InputType = type;

            if (InputType == InputType.Joystick)
            {
                _joystickCursorHandle.SetActive(true);
                _keyboardCursorHandle.SetActive(false);
            }
            else if (InputType == InputType.KeyboardMouse)
            {
                _joystickCursorHandle.SetActive(false);
                _keyboardCursorHandle.SetActive(true);
            }
        }

        /// <summary>
        /// Returns null when a super-chord difference of any of the action's chords is held.
        /// Otherwise it builds an AxisUpdate from the cached ActionAxisValue, even when the value
        /// has not changed; AxisChanged tells the handler whether it did.
        /// </summary>
        private InputEvent? PrepareAxisEvent(InputAction action)
        {
            ActionAxisValue activeAxis = null;

            for (int i = 0; i < _actionAxisValues.Count; i++)
            {
                if (_actionAxisValues[i].InputAction == action)
                {
                    foreach (InputChord chord in action.Chords)
                    {
                        if (SuperChordActive(chord, _isHeldKey))
                        {
                            return null;
                        }
                    }

                    activeAxis = _actionAxisValues[i];
                    break;
                }
            }

            var ie = new InputEvent
            {
                Name = activeAxis.InputAction.Name,
                Type = InputEventType.AxisUpdate,
                InputType = activeAxis.InputType,
                AxisValue = activeAxis.Value,
                AxisChanged = activeAxis.Value != activeAxis.LastValue
            };

            return ie;
        }

        /// <summary>
        /// A press takes precedence over a release in the same frame. Button events carry NaN as
        /// their axis value.
        /// </summary>
        private InputEvent? PrepareActionEvent(InputAction action)
        {
            InputType active = IsJustPressed(action);
            InputEventType eventType = InputEventType.None;

            if (active != InputType.None)
            {
                eventType = InputEventType.Pressed;
            }
            else
            {
                active = IsJustReleased(action);
                if (active != InputType.None)
                {
                    eventType = InputEventType.Released;
                }
            }

            if (eventType == InputEventType.None)
            {
                return null;
            }

            var ie = new InputEvent {Name = action.Name, Type = eventType, InputType = active, AxisValue = float.NaN};

            return ie;
        }

        /// <summary>
        /// Events are built and sent in _actionList order. Only button events and axis events whose
        /// value changed can switch InputType, so a resting stick reporting an unchanged value does
        /// not switch input back to joystick.
        /// </summary>
        private void DispatchEvents()
        {
            for (int i = 0; i < _actionList.Count; i++)
            {
                InputAction action = _actionList[i];
                InputEvent? action_ie = action.IsAxis ? PrepareAxisEvent(action) : PrepareActionEvent(action);
                if (action_ie.HasValue)
                {
                    if (!action.IsAxis || action_ie.Value.AxisChanged)
                    {
                        SetInputType(action_ie.Value.InputType);
                    }

                    DispatchEvent(action_ie.Value);
                }
            }
        }

        /// <summary>
        /// Order matters: raw axes, then keys, then action axes, then dispatch, then cursor
        /// handles, then any pending override. Nothing runs while both set arrays are empty.
        /// </summary>
        public void Update()
        {
            if (_inputSets.Length == 0 && _overrideInputSets.Length == 0)
            {
                return;
            }

            UpdateAxisValues();
            UpdateKeyValues();

            UpdateActionAxes();
            DispatchEvents();

            CursorHandle.ApplyAll();

            if (_requestOverrideInput)
            {
                SetOverrideInputSets(_requestedOverrides);
            }
        }
    }
}
