/*
 * Shows the current input device's icon for one named input action and forwards that action's
 * input events to subscribers. Init stores the InputController and, if the object is active, runs
 * Setup, which picks the icon and registers OnInputEvent with the controller's handlers. OnEnable
 * repeats the registration once a controller exists, and OnDisable removes it. OnInputEvent
 * refreshes the icon on device changes and otherwise raises OnHotkeyAxis and OnHotkeyHit when the
 * event matches EventExpected and EventTypeExpected. The _hidden flag, which TrySetIcon sets from
 * ShowPCHotkey or ShowJoystickHotkey, both hides the icon and blocks the callbacks.
 */
using System;
using Base.Core;
using Base.Input;
using Base.UI;
using PhoenixPoint.Common.Game;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewControllers
{
	public class HotkeyController : MonoBehaviour
	{
		private InputController _input;
		public string EventExpected;
		public InputEventType EventTypeExpected = InputEventType.Pressed;
		[LinkableUIAsset]
		public Text HotkeyText;
		[LinkableUIAsset]
		public Image HotkeyIcon;
		public bool ShowPCHotkey = true;
		public bool ShowJoystickHotkey = true;
		private bool _hidden;
		public event Action OnHotkeyHit;
		public event Action<InputEvent> OnHotkeyAxis;
        public void OnEnable()
       {
            // Before Init has run there is no controller, so enabling does nothing here; Init
            // performs the setup later.
            if (_input == null)
			{
				return;
			}
			_input.EventHandlers.AddUnique(OnInputEvent, 0);
			Setup();
        }
        public void OnDisable()
        {
			if (_input == null)
			{
				return;
			}
			_input.EventHandlers.Remove(OnInputEvent);
        }
		public void Init(InputController input)
		{
			_input = input;
			if (base.gameObject.activeInHierarchy)
			{
				Setup();
			}
		}
		public void SetCallback(Action callback)
		{
			// Removing before combining means calling SetCallback again with the same delegate
			// leaves it subscribed once, while other subscribers stay.
			OnHotkeyHit = (Action)Delegate.Remove(OnHotkeyHit, callback);
			OnHotkeyHit = (Action)Delegate.Combine(OnHotkeyHit, callback);
		}
		public void SetCallback(Action<InputEvent> callback)
		{
			OnHotkeyAxis = (Action<InputEvent>)Delegate.Remove(OnHotkeyAxis, callback);
			OnHotkeyAxis = (Action<InputEvent>)Delegate.Combine(OnHotkeyAxis, callback);
		}
		public void SetHidden(bool hidden)
		{
			_hidden = hidden;
			// The icon is visible only when not hidden and a sprite is assigned.
			HotkeyIcon.enabled = !_hidden && HotkeyIcon.sprite != null;
		}
		private void Setup()
		{
			TrySetIcon(_input.InputType);
			// Removing and re-adding leaves OnInputEvent registered after Setup, whether or not
			// OnEnable already registered it.
			_input.EventHandlers.Remove(OnInputEvent);
			_input.EventHandlers.AddUnique(OnInputEvent, 0);
		}
		private void TrySetIcon(InputType currInputType)
		{
			// If the map has no action with this name, the icon sprite and hidden state are left
			// as they were.
			InputAction action = _input.InputMap.GetAction(EventExpected);
			if (action == null)
			{
				return;
			}
			Sprite sprite = null;
			foreach (InputChord chord in action.Chords)
			{
				foreach (InputKey key in chord.Keys)
				{
					string name = key.Name;
					// Keys that belong to a different device type are skipped, so only the current
					// device's bindings can supply an icon.
					if (InputController.InputTypeFromName(name) != currInputType)
					{
						continue;
					}
					// Negative-axis trigger bindings use the display's NegativeKeyIcon rather than
					// its KeyIcon.
					if (key.InputSource == InputSource.AxisTriggerNegative)
					{
						sprite = _input.InputDisplay.GetDisplay(name).NegativeKeyIcon;
					}
					else
					{
						sprite = _input.InputDisplay.GetDisplay(name).KeyIcon;
					}
					if (sprite != null)
					{
						break;
					}
				}
			}
			HotkeyIcon.sprite = sprite;
			HotkeyIcon.enabled = !_hidden && sprite != null;
			// SetHidden then overrides the enabled state set above with the per-device flag; other
			// input types keep the current _hidden value.
			if (currInputType == InputType.Joystick)
			{
				SetHidden(!ShowJoystickHotkey);
			}
			else if (currInputType == InputType.KeyboardMouse)
			{
				SetHidden(!ShowPCHotkey);
			}
		}
		/// <summary>
		/// Returns true only when a subscribed callback ran; while hidden, every event is ignored
		/// except device changes.
		/// </summary>
		private bool OnInputEvent(InputEvent ev)
		{
			if (_hidden && ev.Type != InputEventType.InputTypeChanged)
			{
				return false;
			}
			if (ev.Type == InputEventType.InputTypeChanged)
			{
				TrySetIcon(ev.InputType);
			}
			else if (ev.Type == EventTypeExpected && ev.Name == EventExpected)
			{
				bool result = false;
				// Axis subscribers run only for non-zero axis values; for example, a Pressed event
				// with AxisValue 0 reaches only OnHotkeyHit.
				if (this.OnHotkeyAxis != null && ev.AxisValue != 0f)
				{
					this.OnHotkeyAxis(ev);
					result = true;
				}
				if (this.OnHotkeyHit != null)
				{
					this.OnHotkeyHit();
					result = true;
				}
				return result;
			}
			return false;
		}
	}
}
