/*
 * Shows one entry of the save list and turns its button presses into confirmed actions. A slot is
 * set up either by InitNewSaveSlot, which shows only the new-save button, or by InitUsedSaveSlot,
 * which fills name, dates, location and icon from PPSavegameMetaData and picks which of the
 * overwrite, load and delete buttons appear. Button clicks wired in Awake open a yes/no message
 * box, except for loads that skip confirmation, and the result handlers raise the matching event
 * with the slot's metadata or the typed name. The owner's callbacks are attached to those events
 * during init.
 */
using Base.Core;
using Base.Defs;
using Base.Levels;
using Base.Serialization;
using Base.UI;
using Base.UI.MessageBox;
using Base.Utils;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Saves;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.Entities;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewModules
{
	public class UIModuleSaveGameSlot : MonoBehaviour
	{
		/// <summary>
		/// Raised only after confirmation; the new-save event carries the text entered in the
		/// dialog rather than the suggested name.
		/// </summary>
		public event Action<string> OnNewSavePressed;
		public event Action<PPSavegameMetaData> OnOverwritePressed;
		public event Action<PPSavegameMetaData> OnLoadPressed;
		public event Action<PPSavegameMetaData> OnDeletePressed;

		[Header("Menu elements")]
		[LinkableUIAsset]
		public Image SaveIcon;
		[LinkableUIAsset]
		public Text SaveNameField;
		[LinkableUIAsset]
		public Text IngameDateField;
		[LinkableUIAsset]
		public Text RealtimeDateField;
		[LinkableUIAsset]
		public Text LocationField;
		[LinkableUIAsset]
		public Button NewSaveGameButton;
		[LinkableUIAsset]
		public Button SaveGameButton;
		[LinkableUIAsset]
		public Button LoadGameButton;
		[LinkableUIAsset]
		public Button DeleteGameButton;
		[LinkableUIAsset]
		public GameObject AutosaveHighlight;
		public Sprite GeoscapeScreenshot = null;
		public Sprite TacticalScreenshot = null;

		/// <summary>
		/// Localized format string for Ironman slot names, formatted with the game's
		/// GameStartedIndex as its single argument.
		/// </summary>
		public LocalizedTextBind IronmanName = null;

		public Action OnSavesChanged;

		/// <summary>
		/// When false, load skips the confirmation dialog.
		/// </summary>
		private bool _showSaveConfirmationPopup;

		private PPSavegameMetaData _data;

		/// <summary>
		/// Prefilled as the default input of the new-save name dialog.
		/// </summary>
		private string _suggestedName;

		/// <summary>
		/// Destroyed in OnDisable; Unity's null check on a destroyed object is true, so
		/// InitUsedSaveSlot creates a fresh 1x1 texture on the next use.
		/// </summary>
		private Texture2D _texture;

		private MessageBox _confirmationBox;

		public void InitNewSaveSlot(string suggestedName, Action<string> onNewSavePressed)
		{
			InternalInit();

			_suggestedName = suggestedName;
			// Remove-then-add keeps a single subscription when a pooled slot is reinitialized with
			// the same handler, since delegates built from the same method and target compare
			// equal.
			this.OnNewSavePressed -= onNewSavePressed;
			this.OnNewSavePressed += onNewSavePressed;

			this.NewSaveGameButton.gameObject.SetActive(true);
			this.SaveGameButton.gameObject.SetActive(false);
			this.LoadGameButton.gameObject.SetActive(false);
			this.DeleteGameButton.gameObject.SetActive(false);

			this.AutosaveHighlight.SetActive(false);
		}

		public void InitUsedSaveSlot(
			PPSavegameMetaData data, 
			bool isInSaveWindow, 
			Action<PPSavegameMetaData> onOverwritePressed, 
			Action<PPSavegameMetaData> onLoadPessed,
			Action<PPSavegameMetaData> onDeletePressed,
			bool showSaveConfirmationPopup  )
		{
			InternalInit();
			
			_data = data;
			_showSaveConfirmationPopup = showSaveConfirmationPopup;

			this.OnOverwritePressed -= onOverwritePressed;
			this.OnOverwritePressed += onOverwritePressed;

			this.OnLoadPressed -= onLoadPessed;
			this.OnLoadPressed += onLoadPessed;

			this.OnDeletePressed -= onDeletePressed;
			this.OnDeletePressed += onDeletePressed;


			this.NewSaveGameButton.gameObject.SetActive(false);
			// Overwrite appears only in the save window and load only outside it; the save-type
			// checks below can hide more.
			this.SaveGameButton.gameObject.SetActive(isInSaveWindow);
			this.LoadGameButton.gameObject.SetActive(!isInSaveWindow);
			this.DeleteGameButton.gameObject.SetActive(true);

			SaveNameField.text = data.UserSetName;

			this.AutosaveHighlight.SetActive(false);
			// Ironman saves cannot be overwritten from here and are named from the localized
			// format rather than UserSetName.
			if (data.SaveType == SaveType.Ironman)
			{
				this.SaveGameButton.gameObject.SetActive(false);

				string saveName = string.Format(IronmanName.Localize(), data.GameId.GameStartedIndex);
				SaveNameField.text = saveName;
			}
			// Autosaves and quicksaves can only be loaded: overwrite and delete are hidden and the
			// highlight is shown.
			if (data.SaveType == SaveType.Autosave || data.SaveType == SaveType.Quicksave)
			{
				this.SaveGameButton.gameObject.SetActive(false);
				this.DeleteGameButton.gameObject.SetActive(false);

				this.AutosaveHighlight.SetActive(true);
			}

			IngameDateField.text = data.IngameTime.DisplayDateTimeShort;
			this.IngameDateField.gameObject.SetActive(true);

			this.LocationField.gameObject.SetActive(true);
			LocationField.text = data.LocationName;

			RealtimeDateField.text = data.SaveCreated.DisplayDateTime;
			this.RealtimeDateField.gameObject.SetActive(true);

			if (this._texture == null)
			{
				this._texture = new Texture2D(1, 1);
			}

			// The icon is one of two fixed sprites chosen by the tactical dependency; the save's
			// own screenshot data is not shown here.
			if (data.TacticalSaveDependency.IsEmpty)
			{
				SaveIcon.overrideSprite = GeoscapeScreenshot;
			}
			else
			{
				SaveIcon.overrideSprite = TacticalScreenshot;
			}
		}

		public void InternalInit()
		{
			// Reactivates slots that a previous list refresh deactivated; the message box is
			// fetched once and reused.
			this.gameObject.SetActive(true);
			if(_confirmationBox == null)
			{
				_confirmationBox = GameUtl.GetMessageBox();
			}
		}

		private void Awake()
		{
			// Each button first opens a confirmation, or for loads may go straight to the event;
			// the owner's handlers run from the result callbacks.
			this.NewSaveGameButton.onClick.AddListener(new UnityAction(this.OnNewSaveGamePressed));
			this.SaveGameButton.onClick.AddListener(new UnityAction(this.OnOverwriteGamePressed));
			this.LoadGameButton.onClick.AddListener(new UnityAction(this.OnLoadGamePressed));
			this.DeleteGameButton.onClick.AddListener(new UnityAction(this.OnDeleteGamePressed));
		}

		private void OnDisable()
		{
			GameObject.Destroy(this._texture);
		}

		private void OnNewSaveGamePressed()
		{
			string dialog = I2.Loc.LocalizationManager.GetTranslation("KEY_OPTIONS_NAME_NEW_SAVE");
			// This overload takes the suggested name as the dialog's default input;
			// OnNewSaveConfirmationResult passes the entered text on.
			this._confirmationBox.ShowModal(
				dialog,
				this._suggestedName,
				MessageBoxIcon.Warning, 
				MessageBoxButtons.YesNo,
				OnNewSaveConfirmationResult, this);
		}

		private void OnOverwriteGamePressed()
		{
			string dialog = I2.Loc.LocalizationManager.GetTranslation("KEY_OPTIONS_SAVE_OVERWRITE");
			this._confirmationBox.ShowModal(
				dialog, 
				MessageBoxIcon.Warning, 
				MessageBoxButtons.YesNo,
				OnOverwriteConfirmationResult, this, MessageBox.DialogMode.DialogBox);
		}

		private void OnLoadGamePressed()
		{
			// Loading skips the dialog when the owner turned confirmation off or the current game
			// is in Ironman mode.
			if (!this._showSaveConfirmationPopup)
			{
				OnLoadPressed?.Invoke(this._data);
				return;
			}

			if(GameUtl.GameComponent<PhoenixGame>().SaveManager.IsIronmanMode)
			{
				OnLoadPressed?.Invoke(this._data);
				return;
			}

			string dialog = I2.Loc.LocalizationManager.GetTranslation("KEY_OPTIONS_LOAD_NEW_GAME");
			this._confirmationBox.ShowModal(
				dialog,
				MessageBoxIcon.Warning,
				MessageBoxButtons.YesNo,
				OnLoadConfirmationResult, this, MessageBox.DialogMode.DialogBox);
		}

		private void OnDeleteGamePressed()
		{
			// Fetches the message box anew instead of using _confirmationBox.
			MessageBox messageBox = GameUtl.GetMessageBox();
			string dialog = I2.Loc.LocalizationManager.GetTranslation("KEY_OPTIONS_SAVE_DELETE");
			messageBox.ShowModal(dialog, MessageBoxIcon.Warning, MessageBoxButtons.YesNo, new MessageBox.MessageBoxCallback(OnDeleteConfirmationResult), this, MessageBox.DialogMode.DialogBox);
		}

		private void OnLoadConfirmationResult(MessageBoxCallbackResult res)
		{
			// Both OK and Yes count as confirmation; any other result does nothing.
			if (res.DialogResult == MessageBoxResult.OK || res.DialogResult == MessageBoxResult.Yes)
			{
				OnLoadPressed?.Invoke(this._data);
			}
		}

		private void OnDeleteConfirmationResult(MessageBoxCallbackResult res)
		{
			if (res.DialogResult == MessageBoxResult.OK || res.DialogResult == MessageBoxResult.Yes)
			{
				OnDeletePressed?.Invoke(this._data);
			}
		}

		private void OnOverwriteConfirmationResult(MessageBoxCallbackResult res)
		{
			if (res.DialogResult == MessageBoxResult.OK || res.DialogResult == MessageBoxResult.Yes)
			{
				OnOverwritePressed?.Invoke(this._data);
			}
		}

		private void OnNewSaveConfirmationResult(MessageBoxCallbackResult res)
		{
			if (res.DialogResult == MessageBoxResult.OK || res.DialogResult == MessageBoxResult.Yes)
			{
				OnNewSavePressed?.Invoke(res.InputTextResult);
			}
		}
	}
}
