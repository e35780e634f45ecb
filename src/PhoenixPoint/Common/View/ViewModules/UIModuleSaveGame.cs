/*
 * Builds and drives a scrollable list of save slots for both saving and loading. InitSaveMode or
 * InitLoadMode records the mode and context, then RefreshSaves restarts the InitializeSaveGames
 * coroutine, which reads save metadata, fills slots from the top and hides the leftovers. Slots
 * are pooled in _saveSlots and created from SaveSlotPrefab on demand through GetSaveSlotModule.
 * Confirmed presses on a slot come back through the On...Pressed handlers, which start save,
 * overwrite, load or delete coroutines. Save and delete then call RefreshSaves so the list shows
 * the change, and overwrite does so when its new save was written.
 */
using Base;
using Base.Core;
using Base.Defs;
using Base.Levels;
using Base.Serialization;
using Base.UI;
using Base.Utils;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Saves;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewModules
{
	public class UIModuleSaveGame : MonoBehaviour
	{
		public UIModuleSaveGameSlot SaveSlotPrefab;
		public Button CloseSubmenuButton;

		public VerticalScrollRectScroller Scroller;

		private VerticalScrollRectScroller _saveList;

		/// <summary>
		/// Pool of slot views in list order, with index 0 as the new-save slot in save mode; it
		/// grows through GetSaveSlotModule and never shrinks, since extra slots are only
		/// deactivated.
		/// </summary>
		private List<UIModuleSaveGameSlot> _saveSlots;

		/// <summary>
		/// Parent for slots instantiated later, taken from the first slot found in the hierarchy.
		/// </summary>
		private Transform _listItemsParent;

		private SerializationComponent _serializationComp;

		/// <summary>
		/// Context for the save being written: used for the default name and copied into every new
		/// PPSavegameMetaData.
		/// </summary>
		private UnityDateTime _levelTime;

		private string _locationName;

		private string _screenshotData;

		private bool _isTactical;

		private bool _isSaveMode;

		/// <summary>
		/// Passed to each used slot; false lets a load start without the confirmation dialog.
		/// </summary>
		private bool _showConfirmationForLoad = true;

		/// <summary>
		/// Handle to the running InitializeSaveGames coroutine, kept so a new refresh or OnDisable
		/// can stop it.
		/// </summary>
		private IUpdateable _initializeCrt;

		/// <summary>
		/// Callbacks from the owner, invoked by the close button.
		/// </summary>
		private Action Close;

		private void Awake()
		{
			CloseSubmenuButton.onClick.AddListener(CloseModule);

			if (_saveList == null)
			{
				// The true argument includes inactive children; the first scroller found becomes
				// the list.
				VerticalScrollRectScroller[] scrollers = GetComponentsInChildren<VerticalScrollRectScroller>(true);
				_saveList = scrollers[0];
			}
		}

		public void OnEnable()
		{
			InitIfNeeded();
		}

		public void InitIfNeeded()
		{
			// InitIfNeeded runs from OnEnable, from both Init*Mode methods and from
			// InitializeSaveGames, so each part is guarded to run once, except Scroller.Init,
			// which runs on every call.
			if (_serializationComp == null)
			{
				_serializationComp = GameUtl.GameComponent<SerializationComponent>();
			}

			if (_saveSlots == null)
			{
				int i = 0;
				// Only active slot children are found here. The first is kept as the pooled
				// new-save slot only if save mode is already set at this moment; every other one
				// is destroyed, and missing slots are later built from the prefab.
				UIModuleSaveGameSlot[] modules = GetComponentsInChildren<UIModuleSaveGameSlot>();
				_saveSlots = new List<UIModuleSaveGameSlot>();
				foreach (UIModuleSaveGameSlot module in modules)
				{
					if (_listItemsParent == null)
					{
						_listItemsParent = module.transform.parent;
					}

					if (i == 0 && _isSaveMode)
					{
						this._saveSlots.Add(module);
						i++;
					}
					else
					{
						i++;
						module.gameObject.SetActive(false);
						// Deactivated first because Destroy takes effect at the end of the frame,
						// so the slot disappears at once.
						UnityEngine.Object.Destroy(module.gameObject);
					}
				}
			}

			Scroller.Init(GameUtl.GameComponent<Base.Input.InputController>());
		}

		public void InitSaveMode(Action closeAction, UnityDateTime levelTime, string location, string screenshotData)
		{
			InitIfNeeded();

			_levelTime = levelTime;
			_locationName = location;
			_screenshotData = screenshotData;
			// Removing before adding keeps a single subscription when the owner calls this
			// repeatedly with the same callback.
			this.Close -= closeAction;
			this.Close += closeAction;

			// Set before RefreshSaves, which reads it while building the slots.
			this._isSaveMode = true;

			RefreshSaves();
		}

		public void InitLoadMode(Action closeAction, bool showConfirmationForLoad = true)
		{
			InitIfNeeded();

			this.Close -= closeAction;
			this.Close += closeAction;

			this._isSaveMode = false;
			_showConfirmationForLoad = showConfirmationForLoad;

			RefreshSaves();
		}

		public void OnDisable()
		{
			_initializeCrt?.Stop(null);
		}

		private void RefreshSaves()
		{
			// Stops any rebuild in progress so two coroutines never fill the same slots at once.
			_initializeCrt?.Stop(null);

			var timing = GameUtl.GameComponent<TimeSource>().Timing;
			_initializeCrt = timing.Start(InitializeSaveGames());
		}

		private void CloseModule()
		{
			Close?.Invoke();
		}

		private string GetDefaultSaveGameName()
		{
			// For example, location "Haven" and a StringDateTime of T give "Haven_T", which is
			// then passed through SaveManager.EnsureUnique.
			string tempName = _locationName + "_" + _levelTime.StringDateTime;
			tempName = GameUtl.GameComponent<PhoenixGame>().SaveManager.EnsureUnique(tempName);

			return tempName;
		}

		private void OnNewSaveGamePressed(string saveGameName)
		{
			TimeSource timeSource = GameUtl.GameComponent<TimeSource>();
			// The returned handle is not kept, so RefreshSaves and OnDisable do not stop a save in
			// progress.
			var crt = timeSource.Timing.Start(NewSaveGame(saveGameName, true));
		}

		private void OnOverwriteGamePressed(PPSavegameMetaData ppSaveGameChosen)
		{
			TimeSource timeSource = GameUtl.GameComponent<TimeSource>();
			var crt = timeSource.Timing.Start(OverwriteGame(ppSaveGameChosen));
		}

		private void OnLoadGamePressed(PPSavegameMetaData ppSaveGameChosen)
		{
			TimeSource timeSource = GameUtl.GameComponent<TimeSource>();
			PhoenixGame game = GameUtl.GameComponent<PhoenixGame>();

			var crt = timeSource.Timing.Start(game.SaveManager.LoadGame(ppSaveGameChosen));
		}

		private void OnDeleteGamePressed(PPSavegameMetaData ppSaveGameChosen)
		{
			TimeSource timeSource = GameUtl.GameComponent<TimeSource>();
			var crt = timeSource.Timing.Start(DeleteGame(ppSaveGameChosen, refreshAfter: true));
		}

		private IEnumerator<NextUpdate> DeleteGame(PPSavegameMetaData ppSaveGameChosen, bool refreshAfter)
		{
			// Registered on the running coroutine: a failure in the delete is reported through
			// OnSaveLoadException with the delete message and then caught, so it does not
			// propagate further.
			Timing.CurrentUpdateable.CatchException = delegate (IUpdateable upd, Exception ex)
			{ 
				PhoenixSaveManager saveManager = GameUtl.GameComponent<PhoenixGame>().SaveManager;
				saveManager.OnSaveLoadException(saveManager.Serializer.ErrorMsgOnDeleting.Localize(), ex);
				return UpdateableExceptionAction.CatchException; 
			};
			PhoenixGame game = GameUtl.GameComponent<PhoenixGame>();
			// Waits for the delete coroutine to finish, so the refresh below reads the list after
			// the delete completes.
			yield return Timing.Current.Call(game.SaveManager.DeleteSaveGame(ppSaveGameChosen));

			if (refreshAfter)
			{
				RefreshSaves();
			}

			yield break;
		}

		private IEnumerator<NextUpdate> NewSaveGame(string saveGameName, bool catchException = true)
		{
			Timing.CurrentUpdateable.CatchException = delegate (IUpdateable upd, Exception ex)
			{
				PhoenixSaveManager inSaveManager = GameUtl.GameComponent<PhoenixGame>().SaveManager;
				inSaveManager.OnSaveLoadException(inSaveManager.Serializer.ErrorMsgOnManualSave.Localize(), ex);

				
				// catchException chooses whether the reported error stops here or propagates;
				// OnNewSaveGamePressed passes true.
				return catchException ? UpdateableExceptionAction.CatchException : UpdateableExceptionAction.PropagateException;
			};

			PhoenixSaveManager saveManager = GameUtl.GameComponent<PhoenixGame>().SaveManager;
			// The file name is the EnsureUnique version of the typed name, while the typed name
			// itself is stored as UserSetName, which the slot displays.
			PPSavegameMetaData newMetaData = new PPSavegameMetaData(
				saveManager.EnsureUnique(saveGameName),
				_serializationComp.SavegameVersion,
				saveManager.CurrentGameId,
				saveGameName,
				_levelTime,
				_locationName,
				_screenshotData,
				SaveType.ManualSave,
				saveManager.CurrentGameDependency,
				saveManager.CurrentDifficulty,
				saveManager.EnabledDlc);

			// The created flag is not read here, so the list is refreshed after the save whatever
			// its result.
			yield return Timing.Current.Call(saveManager.SaveGame(newMetaData, SerializationComponent.DefaultExtension, new ByRef<bool>(false), true));

			RefreshSaves();
		}

		private IEnumerator<NextUpdate> OverwriteGame(PPSavegameMetaData ppSaveGameChosen)
		{
			// Overwriting writes a new save under a name derived from the chosen save's
			// UserSetName rather than writing into it; the old save is removed only afterward.
			string newName = ppSaveGameChosen.UserSetName;
			PhoenixSaveManager saveManager = GameUtl.GameComponent<PhoenixGame>().SaveManager;
			newName = saveManager.EnsureUnique(newName);

			Timing.CurrentUpdateable.CatchException = delegate (IUpdateable upd, Exception ex)
			{
				PhoenixSaveManager inSaveManager = GameUtl.GameComponent<PhoenixGame>().SaveManager;
				inSaveManager.OnSaveLoadException(inSaveManager.Serializer.ErrorMsgOnOverwrite.Localize(), ex);
				return UpdateableExceptionAction.CatchException;
			};

			PPSavegameMetaData newMetaData = new PPSavegameMetaData(
				newName,
				_serializationComp.SavegameVersion,
				saveManager.CurrentGameId,
				ppSaveGameChosen.UserSetName,
				_levelTime,
				_locationName,
				_screenshotData,
				SaveType.ManualSave,
				saveManager.CurrentGameDependency,
				saveManager.CurrentDifficulty,
				saveManager.EnabledDlc);

			ByRef<bool> saveCreated = new ByRef<bool>(false);
			yield return Timing.Current.Call(saveManager.SaveGame(newMetaData, SerializationComponent.DefaultExtension, saveCreated, true));
			//delete the old one only if was created
			if (saveCreated.Value)
			{
				yield return Timing.Current.Call(saveManager.DeleteSaveGame(ppSaveGameChosen));

				// Refreshes only in this branch; if no save was created, the list is left as is
				// and the old save remains.
				RefreshSaves();
			}
		}

		private IEnumerator<NextUpdate> InitializeSaveGames()
		{
			InitIfNeeded();

			VerticalScrollRectScroller[] hScrollers = this.GetComponentsInChildren<VerticalScrollRectScroller>(true);
			SerializationComponent _serializationComp = GameUtl.GameComponent<SerializationComponent>();
			
			ByRef<List<SavegameMetaData>> savesMetaData = new ByRef<List<SavegameMetaData>>(null);
			Dictionary<string, UIModuleSaveGameSlot> savesMetaDataToModule = new Dictionary<string, UIModuleSaveGameSlot>();

			PhoenixGame game = GameUtl.GameComponent<PhoenixGame>();
			// Fills savesMetaData through the ByRef; the list below is read from that.
			game.SaveManager.GetSavesNoScreenshots(savesMetaData);

			int i = 0;

			// In save mode, index 0 is the new-save slot with the suggested default name.
			if (this._isSaveMode)
			{
				UIModuleSaveGameSlot saveSlot = GetSaveSlotModule(i);
				saveSlot.InitNewSaveSlot(GetDefaultSaveGameName(), OnNewSaveGamePressed);
				i++;
			}

			if (!this._isSaveMode)
			{
				PPSavegameMetaData autoSaveMetaData = null;
				PPSavegameMetaData quickSaveMetaData = null;

				// Later entries replace earlier ones, so the pinned autosave and quicksave are the
				// last of each type in the order GetSavesNoScreenshots returned.
				foreach (SavegameMetaData savegameMetaData in savesMetaData.Value)
				{
					PPSavegameMetaData metaData = savegameMetaData as PPSavegameMetaData;

					if (metaData.SaveType == SaveType.Autosave)
					{
						autoSaveMetaData = metaData;
					}

					if (metaData.SaveType == SaveType.Quicksave)
					{
						quickSaveMetaData = metaData;
					}
				}

				// Pinned at the top of the load list, autosave first and then quicksave; save mode
				// pins neither.
				if (autoSaveMetaData != null)
				{
					UIModuleSaveGameSlot autoSaveSlot = GetSaveSlotModule(i);
					autoSaveSlot.InitUsedSaveSlot(autoSaveMetaData, this._isSaveMode, OnOverwriteGamePressed, OnLoadGamePressed, OnDeleteGamePressed, _showConfirmationForLoad);
					
					savesMetaDataToModule[autoSaveMetaData.Name] = autoSaveSlot;
					i++;
				}


				if (quickSaveMetaData != null)
				{
					UIModuleSaveGameSlot autoSaveSlot = this.GetSaveSlotModule(i);
					autoSaveSlot.InitUsedSaveSlot(quickSaveMetaData, this._isSaveMode, OnOverwriteGamePressed, OnLoadGamePressed, OnDeleteGamePressed, _showConfirmationForLoad);
					savesMetaDataToModule[quickSaveMetaData.Name] = autoSaveSlot;
					i++;
				}
			}
			

			// Remaining saves, newest creation time first. With HideSystemSaves set, entries that
			// are not PPSavegameMetaData, are not loadable, or are autosaves or quicksaves are
			// skipped, so the pinned system saves do not appear twice.
			foreach (SavegameMetaData mData in savesMetaData.Value.OrderByDescending(p => p.SaveCreated.dateTime).ToList())
			{
				PPSavegameMetaData meta = mData as PPSavegameMetaData;
				if(PhoenixSaveManager.HideSystemSaves && 
					(meta == null || 
					 !meta.IsLoadable() || 
					 (meta.SaveType == SaveType.Quicksave || meta.SaveType == SaveType.Autosave))
					)
				{
					continue;
				}

				UIModuleSaveGameSlot saveSlot = GetSaveSlotModule(i);
				saveSlot.InitUsedSaveSlot(meta, this._isSaveMode, OnOverwriteGamePressed, OnLoadGamePressed, OnDeleteGamePressed, _showConfirmationForLoad);

				savesMetaDataToModule[meta.Name] = saveSlot;

				i++;
			}

			//hide the rest slots
			for (int j = i; j < _saveSlots.Count; j++)
			{
				// Deactivated rather than destroyed; the slot's InternalInit reactivates it when a
				// later refresh reuses it.
				UIModuleSaveGameSlot saveSlot = GetSaveSlotModule(j);
				saveSlot.gameObject.SetActive(false);
			}

			// The whole rebuild happens in one step; the coroutine yields no waits.
			yield break;
		}


		private UIModuleSaveGameSlot GetSaveSlotModule(int index)
		{
			// Callers request indices in order 0, 1, 2 and so on, so normally at most one slot is
			// created per call.
			if (index < _saveSlots.Count)
			{
				return _saveSlots[index];
			}

			UIModuleSaveGameSlot module = null;
			// Creates prefab copies under _listItemsParent until the pool covers index and returns
			// the last one created; with 3 pooled slots and index 5, slots 3, 4 and 5 are created
			// and slot 5 is returned.
			while (index >= _saveSlots.Count)
			{
				module = GameObject.Instantiate<UIModuleSaveGameSlot>(SaveSlotPrefab, _listItemsParent);
				_saveSlots.Add(module);
			}


			return module;
		}
	}

}
