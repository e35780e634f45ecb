/*
 * Runs one on-screen modal dialog, which shows either a message or a text prompt; a dialog opened
 * while another is showing pushes the older one onto a stack. ShowModal fills in the text, icon
 * and buttons, then waits for an initialized home, geoscape or tactical view before Show takes
 * over input, the free cursor and the button listeners. A click, or the mapped Cancel or Submit
 * input, goes through Invoke to CloseModal. CloseModal hides the box and runs the callback, then
 * keeps any dialog the callback opened, reopens the last stacked one, or releases the input
 * overrides.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Base.Core;
using Base.Eventus;
using Base.Input;
using Base.Levels;
using Base.UI.FreeCursor;
using Base.Utils;
using Base.View;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Levels;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.View;
using PhoenixPoint.Home.View;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.View;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityTools.UI.QuasaTra;

namespace Base.UI.MessageBox;

public class MessageBox : MonoBehaviour
{
	public enum DialogMode
	{
		DialogBox,
		InputDialogBox
	}

	/// <summary>
	/// Everything needed to rebuild a dialog, so a stacked one reappears exactly as it was when
	/// popped.
	/// </summary>
	private class ModalData
	{
		public DialogMode DialogMode;

		public string Content;

		public MessageBoxIcon Icon;

		public MessageBoxButtons Buttons;

		public MessageBoxCallback Callback;

		public object Sender;

		public ModalData(string content, DialogMode mode, MessageBoxIcon icon, MessageBoxButtons buttons, MessageBoxCallback callback, object sender)
		{
			Content = content;
			DialogMode = mode;
			Icon = icon;
			Buttons = buttons;
			Callback = callback;
			Sender = sender;
		}
	}

	public Action DialogHandled;

	public delegate void MessageBoxCallback(MessageBoxCallbackResult res);

	public GameObject DialogBox;

	public GameObject InputConsumer;

	public List<MessageBoxIconLinker> Icons;

	public Button OK;

	public Button Cancel;

	public Button Retry;

	public Button Abort;

	public Button Ignore;

	public Button Yes;

	public Button No;

	public QuasaTra TextContent;

	public InputField InputField;

	public InputSetDef MessageBoxInput;

	public FreeCursorSettingsDef FreeCursorSettings;

	public List<HotkeyController> Hotkeys;

	public UIEventDef AnyWindowShow;

	private InputController _input;

	/// <summary>
	/// Dialogs displaced by a newer ShowModal call; the most recently displaced one is restored
	/// first.
	/// </summary>
	private Stack<ModalData> _modalPopupStack = new Stack<ModalData>();

	/// <summary>
	/// Set when the text object is enabled but an ancestor is inactive; Update then repeats the
	/// text refresh and makes the box opaque once it is visible.
	/// </summary>
	private bool _queryWhenVisible;

	private MessageBoxCallback _callbackHandler;

	private ModalData _currentData;

	public void ShowModal(string content, MessageBoxIcon icon, MessageBoxButtons buttons, MessageBoxCallback callback, object sender = null, DialogMode mode = DialogMode.DialogBox)
	{
		GameUtl.GameComponent<EventusManager>().PlayEventDirect(AnyWindowShow, base.gameObject);
		// A dialog that is already showing is pushed rather than dropped, and comes back when the
		// new one closes.
		if (_currentData != null)
		{
			_modalPopupStack.Push(_currentData);
		}
		_currentData = new ModalData(content, mode, icon, buttons, callback, sender);
		ClearMessageBox();
		TextContent.Text = content;
		TextContent.UpdateContent();
		// The box stays transparent until Update sees the text in an active hierarchy and
		// refreshes it again.
		if (TextContent.gameObject.activeSelf && !TextContent.gameObject.activeInHierarchy)
		{
			_queryWhenVisible = true;
			DialogBox.GetComponent<CanvasGroup>().alpha = 0f;
		}
		if (mode == DialogMode.InputDialogBox)
		{
			InputField.gameObject.SetActive(value: true);
		}
		foreach (MessageBoxIconLinker iconLinker in Icons)
		{
			if (iconLinker.Icon == icon)
			{
				iconLinker.Visual.gameObject.SetActive(value: true);
			}
		}
		// Walks the single-bit flags 1, 2, 4 … 64 (i = 0 to 6) and enables one button per set bit;
		// for example, buttons = 1|4 turns on the buttons for flags 1 and 4. A set bit that
		// GetButton does not map makes it throw.
		for (int i = 0; (1 << i) <= 64; i++)
		{
			MessageBoxButtons messageBoxButtons = (MessageBoxButtons)(1 << i);
			if ((buttons & messageBoxButtons) != 0)
			{
				GetButton(messageBoxButtons).gameObject.SetActive(value: true);
			}
		}
		_callbackHandler = callback;
		// Input and the buttons are only taken over once a view is ready; Show ignores the call if
		// no dialog is current by then.
		GameUtl.Game().GetComponent<Core.Game>().Timing.Start(WaitForView());
	}

	private void Update()
	{
		if (TextContent.gameObject.activeInHierarchy && _queryWhenVisible)
		{
			TextContent.UpdateContent();
			_queryWhenVisible = false;
			DialogBox.GetComponent<CanvasGroup>().alpha = 1f;
		}
	}

	/// <summary>
	/// Coroutine form of ShowModal. It yields every frame until the dialog's callback runs and,
	/// when result is given, stores the outcome in it, so a caller can yield on this routine and
	/// then read result.Value.
	/// </summary>
	public IEnumerator<NextUpdate> ShowModalCrt(string content, MessageBoxIcon icon, MessageBoxButtons buttons, ByRef<MessageBoxCallbackResult> result, object sender = null, DialogMode mode = DialogMode.DialogBox)
	{
		bool finished = false;
		MessageBoxCallback callback = delegate(MessageBoxCallbackResult res)
		{
			if (result != null)
			{
				result.Value = res;
			}
			finished = true;
		};
		ShowModal(content, icon, buttons, callback, sender, mode);
		while (!finished)
		{
			yield return NextUpdate.NextFrame;
		}
	}

	/// <summary>
	/// The suggested text is set after ShowModal because ShowModal's ClearMessageBox empties the
	/// field.
	/// </summary>
	public void ShowModal(string content, string suggestedText, MessageBoxIcon icon, MessageBoxButtons buttons, MessageBoxCallback callback, object sender = null)
	{
		ShowModal(content, icon, buttons, callback, sender, DialogMode.InputDialogBox);
		InputField.text = suggestedText;
	}

	public void CloseModal(MessageBoxCallbackResult result)
	{
		DialogHandled?.Invoke();
		DialogBox.SetActive(value: false);
		InputConsumer.SetActive(value: false);
		DetachClickEvents();
		// Cleared before the callback so that a ShowModal call made inside it becomes current
		// instead of being stacked behind this closed dialog.
		_currentData = null;
		_callbackHandler?.Invoke(result);
		// The callback may have opened a new dialog, which then stays current.
		if (_currentData != null)
		{
			return;
		}
		// Reopening a stacked dialog reruns ShowModal, so it waits for a ready view again and
		// reapplies the input overrides.
		if (_modalPopupStack.Count > 0)
		{
			ModalData modalData = _modalPopupStack.Pop();
			ShowModal(modalData.Content, modalData.Icon, modalData.Buttons, modalData.Callback, modalData.Sender, modalData.DialogMode);
			return;
		}
		_input.ClearOverrideInputSet();
		GameUtl.GetFreeCursorController().ControllerSettingsOverride = null;
		_input.OverrideEventHandlers.Remove(OnInputEventInternal);
	}

	private Button GetButton(MessageBoxButtons button)
	{
		return button switch
		{
			MessageBoxButtons.OK => OK, 
			MessageBoxButtons.Cancel => Cancel, 
			MessageBoxButtons.Retry => Retry, 
			MessageBoxButtons.Abort => Abort, 
			MessageBoxButtons.Ignore => Ignore, 
			MessageBoxButtons.Yes => Yes, 
			MessageBoxButtons.No => No, 
			_ => throw new ArgumentException($"Unrecognized MessageBoxButtons value {button}"), 
		};
	}

	/// <summary>
	/// Polls every frame until the current level is Playing and its home, geoscape or tactical view
	/// is initialized, then calls Show. A level with none of those controllers keeps it polling.
	/// Afterwards it parks on NextUpdate.Never instead of ending.
	/// </summary>
	private IEnumerator<NextUpdate> WaitForView()
	{
		bool viewReadyForModal = false;
		Level _eLevel = null;
		while (!viewReadyForModal)
		{
			yield return NextUpdate.NextFrame;
			_eLevel = GameUtl.CurrentLevel();
			if (_eLevel != null && _eLevel.CurrentState == Level.State.Playing)
			{
				if (_eLevel.GetComponent<MenuLevelController>() != null)
				{
					viewReadyForModal = PushMessageBoxState(_eLevel.GetComponent<HomeScreenView>());
				}
				else if (_eLevel.GetComponent<GeoLevelController>() != null)
				{
					viewReadyForModal = PushMessageBoxState(_eLevel.GetComponent<GeoscapeView>());
				}
				else if (_eLevel.GetComponent<TacticalLevelController>() != null)
				{
					viewReadyForModal = PushMessageBoxState(_eLevel.GetComponent<TacticalView>());
				}
			}
		}
		yield return NextUpdate.Never;
	}

	private void Show()
	{
		if (_currentData == null)
		{
			return;
		}
		// The input controller lookup and hotkey initialization happen once, on the first dialog
		// shown.
		if (_input == null)
		{
			GameObject game = GameUtl.Game();
			_input = game.GetComponent<InputController>();
			foreach (HotkeyController hotkey in Hotkeys)
			{
				hotkey.Init(_input);
			}
		}
		_input.RequestOverrideInputSet(MessageBoxInput);
		GameUtl.GetFreeCursorController().ControllerSettingsOverride = FreeCursorSettings;
		_input.OverrideEventHandlers.AddUnique(OnInputEventInternal, 0);
		// Detaching first keeps a button from gaining a second listener when Show runs for several
		// dialogs in a row.
		DetachClickEvents();
		AttachClickEvents();
		DialogBox.SetActive(value: true);
		InputConsumer.SetActive(value: true);
		if (_currentData.DialogMode == DialogMode.InputDialogBox)
		{
			InputField.Select();
			InputField.ActivateInputField();
		}
		if (Yes.gameObject.activeInHierarchy)
		{
			GameUtl.GetFreeCursorController().ForceCursorPosition(Yes);
		}
		else if (OK.gameObject.activeInHierarchy)
		{
			GameUtl.GetFreeCursorController().ForceCursorPosition(OK);
		}
	}

	private void ClearMessageBox()
	{
		foreach (MessageBoxIconLinker icon in Icons)
		{
			icon.Visual.gameObject.SetActive(value: false);
		}
		InputField.text = string.Empty;
		InputField.gameObject.SetActive(value: false);
		OK.gameObject.SetActive(value: false);
		Cancel.gameObject.SetActive(value: false);
		Retry.gameObject.SetActive(value: false);
		Abort.gameObject.SetActive(value: false);
		Ignore.gameObject.SetActive(value: false);
		Yes.gameObject.SetActive(value: false);
		No.gameObject.SetActive(value: false);
	}

	private bool PushMessageBoxState(GameView view)
	{
		if (!view.ViewInitialized)
		{
			return false;
		}
		Show();
		return true;
	}

	/// <summary>
	/// For a prompt, OK or Yes with an empty field does nothing and leaves the dialog open;
	/// otherwise the text is sanitized into InputTextResult. Every other button closes the dialog
	/// without reading the field.
	/// </summary>
	private void Invoke(MessageBoxResult result)
	{
		MessageBoxCallbackResult messageBoxCallbackResult = new MessageBoxCallbackResult
		{
			DialogResult = result
		};
		if (_currentData.DialogMode == DialogMode.InputDialogBox && (result == MessageBoxResult.OK || result == MessageBoxResult.Yes))
		{
			if (string.IsNullOrEmpty(InputField.text))
			{
				return;
			}
			messageBoxCallbackResult.InputTextResult = ValidateSaveName(InputField.text);
		}
		CloseModal(messageBoxCallbackResult);
	}

	/// <summary>
	/// Replaces each non-word character with an underscore, then does the same for any remaining
	/// character the OS forbids in file names; for example, "my save?" becomes "my_save_".
	/// </summary>
	private string ValidateSaveName(string input)
	{
		input = Regex.Replace(input, "[^\\w_]", "_");
		char[] invalidFileNameChars = System.IO.Path.GetInvalidFileNameChars();
		foreach (char oldChar in invalidFileNameChars)
		{
			input = input.Replace(oldChar, '_');
		}
		return input;
	}

	private void AttachClickEvents()
	{
		OK.onClick.AddListener(OnOKClick);
		Cancel.onClick.AddListener(OnCancelClick);
		Retry.onClick.AddListener(OnRetryClick);
		Abort.onClick.AddListener(OnAbortClick);
		Ignore.onClick.AddListener(OnIgnoreClick);
		Yes.onClick.AddListener(OnYesClick);
		No.onClick.AddListener(OnNoClick);
	}

	private void DetachClickEvents()
	{
		OK.onClick.RemoveListener(OnOKClick);
		Cancel.onClick.RemoveListener(OnCancelClick);
		Retry.onClick.RemoveListener(OnRetryClick);
		Abort.onClick.RemoveListener(OnAbortClick);
		Ignore.onClick.RemoveListener(OnIgnoreClick);
		Yes.onClick.RemoveListener(OnYesClick);
		No.onClick.RemoveListener(OnNoClick);
	}

	private void OnNoClick()
	{
		Invoke(MessageBoxResult.No);
	}

	private void OnIgnoreClick()
	{
		Invoke(MessageBoxResult.Ignore);
	}

	private void OnAbortClick()
	{
		Invoke(MessageBoxResult.Abort);
	}

	private void OnRetryClick()
	{
		Invoke(MessageBoxResult.Retry);
	}

	private void OnCancelClick()
	{
		Invoke(MessageBoxResult.Cancel);
	}

	private void OnOKClick()
	{
		Invoke(MessageBoxResult.OK);
	}

	private void OnYesClick()
	{
		Invoke(MessageBoxResult.Yes);
	}

	/// <summary>
	/// Returning true consumes the event. Cancel picks the first visible button of Cancel, Abort,
	/// Ignore, No; Submit or ConfirmAction picks OK, then Yes. Any other input passes through.
	/// </summary>
	private bool OnInputEventInternal(InputEvent ev)
	{
		if (ev.Type == InputEventType.Pressed)
		{
			if (ev.Name == "Cancel")
			{
				if (Cancel.gameObject.activeInHierarchy)
				{
					OnCancelClick();
					return true;
				}
				if (Abort.gameObject.activeInHierarchy)
				{
					OnAbortClick();
					return true;
				}
				if (Ignore.gameObject.activeInHierarchy)
				{
					OnIgnoreClick();
					return true;
				}
				if (No.gameObject.activeInHierarchy)
				{
					OnNoClick();
					return true;
				}
			}
			else if (ev.Name == "Submit" || ev.Name == "ConfirmAction")
			{
				// Left unconsumed while the text field has focus, so the event is not turned into
				// a button click here.
				if (InputField.isFocused)
				{
					return false;
				}
				// With a joystick, confirm is left unconsumed when a selectable is under the free
				// cursor, so the default button does not override that selection.
				if (_input.InputType == InputType.Joystick)
				{
					ValneTix.ConsoleCursors.FreeCursorController freeCursorController = GameUtl.GetFreeCursorController();
					if (freeCursorController != null && freeCursorController.IsSelectableUnderTheCursor())
					{
						return false;
					}
				}
				if (OK.gameObject.activeInHierarchy)
				{
					OnOKClick();
					return true;
				}
				if (Yes.gameObject.activeInHierarchy)
				{
					OnYesClick();
					return true;
				}
			}
		}
		return false;
	}
}
