/*
 * Keeps an in-memory catalogue of Phoenix Point savegames and runs save, load, delete and cleanup
 * as coroutines on the game's Timing. OnNewUser fills the catalogue from the serializer and prunes
 * surplus quicksaves, autosaves and unreferenced system saves. Before a tactical mission,
 * SaveCurrentGeoscape and SaveCurrentRestartIfNone write hidden system saves and record their
 * names in CurrentGameDependency. Player-facing saves made meanwhile are registered against that
 * dependency in _dependenciesToTacticalGames, and the system saves are deleted only once nothing
 * refers to them. Loading goes through PrepareLoadGame, which swaps the current dependency and
 * game identity before the level is finished and reloaded.
 */
using Base;
using Base.Core;
using Base.Defs;
using Base.Levels;
using Base.Platforms;
using Base.Serialization;
using Base.UI.MessageBox;
using Base.Utils;
using Base.Utils.GameConsole;
using Base.Utils.Maths;
using Newtonsoft.Json;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Levels;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Geoscape.Levels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Common.Saves
{
    /// <summary>
    /// Init must run before any other member, since nearly every coroutine goes through Serializer,
    /// _game or _timing. OnNewUser must also run first, because it creates the two dictionaries
    /// that the other members read without null checks.
    /// </summary>
    public class PhoenixSaveManager
    {
        public PhoenixSerializationComponent Serializer { get; private set; }
        public const string QuicksaveName = "quicksave";
        public const string AutosaveName = "autosave";

        public const string GameIndex = "GameIndex";
        public const string GeoscapeLocationName = "Geoscape";
        /// <summary>
        /// Newest loadable save by creation time. It is recomputed in OnNewUser and after a
        /// deletion, and replaced after each successful loadable write.
        /// </summary>
        public PPSavegameMetaData LatestSave { get; private set; }
        public PPSavegameMetaData LatestLoad
        {
            get { return _latestLoad; }
            // Setting null sets the game id to PPGameId.Invalid but leaves IsIronmanMode
            // unchanged. A non-null value copies its id and marks Ironman mode only when its
            // SaveType is Ironman.
            private set
            {
                _latestLoad = value;
                _currentGameId = _latestLoad == null ? PPGameId.Invalid : value.GameId;
                if (_latestLoad != null)
                {
                    IsIronmanMode = value.SaveType == SaveType.Ironman;
                }
            }
        }
        public PPGameId CurrentGameId { get { return _currentGameId; } }
        public GameDifficultyLevelDef CurrentDifficulty { get { return _currentDifficulty; } }
        public EntitlementDef[] EnabledDlc { get { return _enabledDlc; } }
        public bool IsIronmanMode { get; private set; }
        public bool IsSaveLoadEnabled { get; set; } = true;

        /// <summary>
        /// When non-null, IronmanSave, QuickSave and SaveWithName use this as the save's in-game
        /// time instead of reading a level clock; QuickSave still overrides it with the tactical
        /// GlobalTime during a mission.
        /// </summary>
        public UnityDateTime CurrentTime;

        public bool HasRestartSave
        {
            // True only when a restart save name is recorded and that name is still in the
            // catalogue; it can be false after OnNewUser or DeleteSaveGame has dropped the entry.
            get { return !string.IsNullOrWhiteSpace(CurrentGameDependency.CorrespondingRestartSave) && _allSavesNoScreenshotsMap.ContainsKey(CurrentGameDependency.CorrespondingRestartSave); }
        }

        public PPSavegameMetaData AutoSave { get; private set; }

        PhoenixGame _game;
        Timing _timing;

        /// <summary>
        /// Shared guard for IronmanSave, QuickSave and QuickLoad. It is cleared on success, on a
        /// failed write and in the exception handler, so a second request during a write is refused
        /// instead of overlapping.
        /// </summary>
        bool _saveInProgress = false;

        // this is a dictionary of (simple) Name Keys and (huge) meta data values, which are immutable - names keys are seldom copied, meta data is just provided as a reference
        // moving PPSavegameMetaData to a list would be more efficient but isn't entirely necessary
        [ConsoleVariable(Alias = "enable_all_dlcs", Description = " Enables all DLCs for current game")]
        public static bool EnableAllDlcs = false;

        Dictionary<string, PPSavegameMetaData> _allSavesNoScreenshotsMap;  
        /// <summary>
        /// Maps each tactical dependency to the names of player-facing saves that reference it.
        /// While a dependency's set is non-empty, its geoscape and restart system saves must stay
        /// on disk.
        /// </summary>
        Dictionary<TacticalSaveDependency, HashSet<string>> _dependenciesToTacticalGames;
        PPSavegameMetaData _latestLoad;

        PPGameId _currentGameId;
        GameDifficultyLevelDef _currentDifficulty;
        /// <summary>
        /// Starts as an empty array, not null, so saves created before any game starts or loads
        /// still get a valid DLC list.
        /// </summary>
        EntitlementDef[] _enabledDlc = new EntitlementDef[0];
        /// <summary>
        /// The geoscape and restart system saves that belong to the tactical mission in progress.
        /// It is used as a dictionary key and copied into every quick, manual and Ironman save.
        /// </summary>
        public TacticalSaveDependency CurrentGameDependency;
        /// <summary>
        /// The single tracked quicksave; QuickSave replaces it and deletes the previous file only
        /// after the new one has been written.
        /// </summary>
        PPSavegameMetaData _quickSave;
        /// <summary>
        /// The Ironman save for the running game. IronmanSave deletes the old one after each
        /// successful write, and PrepareLoadGame compares against it.
        /// </summary>
        PPSavegameMetaData _currentIronmanSave;
        MessageBox _confirmationBox;
        /// <summary>
        /// Both switches are flipped together by set_system_saves_shown. When saves are shown,
        /// surplus system saves are neither deleted nor hidden.
        /// </summary>
        public static bool DeleteRedundantSaves = true;
        public static bool HideSystemSaves = true;

        public void Init(SerializationComponent serializer, PhoenixGame game)
        {
            // A serializer that is not a PhoenixSerializationComponent leaves Serializer null
            // through the `as` cast.
            Serializer = serializer as PhoenixSerializationComponent;
            _game = game;
            _timing = _game.Timing;
        }

        /// <summary>
        /// Quickload needs both a tracked quicksave, found in OnNewUser or written by QuickSave,
        /// and save/load not being disabled.
        /// </summary>
        public bool CanQuickLoad()
        {
            if (_quickSave == null)
            {
                return false;
            }

            if (!IsSaveLoadEnabled)
            {
                return false;
            }

            return true;
        }

        public string GetSaveGameSlotName(int slotNumber)
        {
            return $"SaveSlot{slotNumber}";
        }

        /// <summary>
        /// Appends "_1", "_2", … until the name is free in the catalogue. For example, with
        /// "autosave" and "autosave_1" taken, this returns "autosave_2". Only the catalogue is
        /// checked, not the files on disk, so it relies on OnNewUser having loaded every save.
        /// </summary>
        public string EnsureUnique(string originalName)
        {
            string result = originalName;
            if (!_allSavesNoScreenshotsMap.ContainsKey(result))
            {
                return result;
            }

            string mod = "";
            int suffixId = 0;
            do
            {
                suffixId++;
                mod = "_" + suffixId;
                result = originalName + mod;
            } while (_allSavesNoScreenshotsMap.ContainsKey(result));

            return result;
        }

        /// <summary>
        /// Looks up the slot's save through GetSaveGame and reports through the ByRef whether a
        /// match was found.
        /// </summary>
        public IEnumerator<NextUpdate> IsSaveGameExistsInSlot(int slotNumber, ByRef<bool> result)
        {
            ByRef<SavegameMetaData> savegame = new ByRef<SavegameMetaData>(null);
            yield return Timing.Current.Call(GetSaveGame(slotNumber, savegame), null);
            result.Value = savegame.Value != null;
        }

        /// <summary>
        /// Asks the serializer for a fresh list each call instead of using the catalogue, and takes
        /// the first name that matches ignoring case, or null if none does.
        /// </summary>
        public IEnumerator<NextUpdate> GetSaveGame(string gameName, ByRef<SavegameMetaData> metaData)
        {
            ByRef<List<SavegameMetaData>> saveGames = new ByRef<List<SavegameMetaData>>(null);
            yield return Timing.Current.Call(Serializer.GetSavegames(saveGames, false));

            metaData.Value = saveGames.Value.FirstOrDefault(sg => string.Equals(sg.Name, gameName, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Slot saves are named "SaveSlot" plus the number, so slot 2 is looked up as "SaveSlot2".
        /// </summary>
        public IEnumerator<NextUpdate> GetSaveGame(int slotNumber, ByRef<SavegameMetaData> metaData)
        {
            string gameName = GetSaveGameSlotName(slotNumber);

            yield return Timing.Current.Call(GetSaveGame(gameName, metaData), null);
        }

        /// <summary>
        /// A non-negative SaveSlot overrides SaveGameName. For example, slot 3 searches for
        /// "SaveSlot3", while slot -1 searches for the given name.
        /// </summary>
        public IEnumerator<NextUpdate> GetSaveGame(LoadSaveGameResult saveGameResult, ByRef<SavegameMetaData> metaData)
        {
            string gameName = saveGameResult.SaveGameName;
            if (saveGameResult.SaveSlot >= 0)
            {
                gameName = GetSaveGameSlotName(saveGameResult.SaveSlot);
            }

            yield return Timing.Current.Call(GetSaveGame(gameName, metaData), null);
        }

        public IEnumerator<NextUpdate> GetSavegames(ByRef<List<SavegameMetaData>> saveGames)
        {
            yield return Timing.Current.Call(Serializer.GetSavegames(saveGames, false));
        }

        /// <summary>
        /// Writes through the current level's ISavegameProvider, then updates the catalogue and the
        /// dependency map. When the level has no provider it returns at once and leaves success as
        /// the caller set it, which is false in every caller here.
        /// </summary>
        public IEnumerator<NextUpdate> SaveGame(PPSavegameMetaData metaData, string extension, ByRef<bool> success, bool showCurtain)
        {

            if (_game.CurrentLevel.GetComponent<ISavegameProvider>() == null)
            {
                yield break;
            }

            if (showCurtain)
            {
                GameUtl.GetInGameLoadingCurtain().ShowCurtain();
            }

            //performing a save operation
            yield return Timing.Current.Call(_game.CurrentLevel.WriteSavegame(metaData, extension, success), null);
            if (success.Value)
            {
                if (metaData.IsLoadable())
                {
                    LatestSave = metaData;
                }

                // The entry is added or replaced by name so that EnsureUnique and later lookups
                // see the new save right away.
                _allSavesNoScreenshotsMap[metaData.Name] = metaData;

                // The screenshot is dropped only after the write, so the file keeps it and the
                // cached entry does not.
                metaData.ScreenshotStringData = null;
                // Only player-facing save types are registered against the current tactical
                // dependency. This keeps the geoscape and restart system saves alive while such a
                // save exists. The key is CurrentGameDependency, not the save's own field.
                if (metaData.SaveType == SaveType.ManualSave || metaData.SaveType == SaveType.Ironman || metaData.SaveType == SaveType.Quicksave)
                {
                    if (CurrentGameDependency.IsEmpty == false)
                    {
                        if (!_dependenciesToTacticalGames.ContainsKey(CurrentGameDependency))
                        {
                            _dependenciesToTacticalGames[CurrentGameDependency] = new HashSet<string>();
                        }
                        _dependenciesToTacticalGames[CurrentGameDependency].Add(metaData.Name);
                    }
                }
            }
            else
            {
                Debug.LogError("SAVE OPERATION:" + "Saving game " + metaData.Name + " failed!!!");
            }

            // The curtain is hidden on failure too, because this step runs whatever the write
            // result was.
            if (showCurtain)
            {
                GameUtl.GetInGameLoadingCurtain().HideCurtain();
            }
        }

        /// <summary>
        /// Each new game gets a new id from a counter kept in the options. For example, if
        /// GameIndex is stored as 4, the id is created from 5 and 5 is written back. The difficulty
        /// falls back to the shared default, and the DLC list falls back to an empty array.
        /// </summary>
        public void OnNewGame(GeoscapeGameParams gameParams)
        {
            OptionsComponent opt = _game.GetComponent<OptionsComponent>();

            int i = opt.Options.Get<int>(GameIndex, 0);
            i++;
            _currentGameId = PPGameId.CreateNew(i);
            opt.Options.Set<int>(GameIndex, i);
            IsIronmanMode = gameParams.IsIronmanMode;
            _currentDifficulty = gameParams.Difficulty ?? GameUtl.GameComponent<SharedData>().DefaultDifficultyLevel;
            _enabledDlc = gameParams.EnabledDlc ?? new EntitlementDef[0];
        }

        /// <summary>
        /// Returns a new list holding the cached entries, whose screenshot data has already been
        /// emptied.
        /// </summary>
        public void GetSavesNoScreenshots(ByRef<List<SavegameMetaData>> result)
        {
            result.Value = new List<SavegameMetaData>();
            foreach (KeyValuePair<string, PPSavegameMetaData> savegameMetaData in _allSavesNoScreenshotsMap)
            {
                result.Value.Add(savegameMetaData.Value);
            }
        }

        /// <summary>
        /// Rebuilds all state for a newly signed-in user. It optionally migrates old saves, reloads
        /// the catalogue, keeps only the newest quicksave and autosave, removes unreferenced system
        /// saves, and hides saves whose geoscape dependency is gone.
        /// </summary>
        public IEnumerator<NextUpdate> OnNewUser(SerializationComponent.MigrateSavegameHandler handler = null)
        {
            if (handler != null)
            {
                yield return Timing.Current.Call(Serializer.MigrateSavegames(handler));
            }

            // Both maps are replaced, not cleared, so nothing from the previous user carries over;
            // LatestLoad is reset too.
            _allSavesNoScreenshotsMap = new Dictionary<string, PPSavegameMetaData>();
            _dependenciesToTacticalGames = new Dictionary<TacticalSaveDependency, HashSet<string>>();
            LatestLoad = null;
            ByRef<List<SavegameMetaData>> saves = new ByRef<List<SavegameMetaData>>(null);
            yield return Timing.Current.Call(Serializer.GetSavegames(saves, false));

            HashSet<PPSavegameMetaData> savesPendingDelete = new HashSet<PPSavegameMetaData>();
            // Entries that are not PPSavegameMetaData are skipped entirely and never enter the
            // catalogue.
            foreach (SavegameMetaData save in saves.Value)
            {

                PPSavegameMetaData ppSavegameMetaData = save as PPSavegameMetaData;
                if (ppSavegameMetaData != null)
                {

                    _allSavesNoScreenshotsMap[ppSavegameMetaData.Name] = ppSavegameMetaData;

                    // Emptying the screenshot keeps the catalogue metadata-only, as its name says.
                    ppSavegameMetaData.ScreenshotStringData = "";
                    if (ppSavegameMetaData.IsLoadable())
                    {
                        if (LatestSave == null || LatestSave.SaveCreated.dateTime < ppSavegameMetaData.SaveCreated.dateTime)
                        {
                            LatestSave = ppSavegameMetaData;
                        }
                    }
                    // Of several quicksaves, only the newest by SaveCreated is kept. Each older
                    // one goes into savesPendingDelete, whether it is met first or later in the
                    // loop. When two times are equal, the later one in the loop wins.
                    if (ppSavegameMetaData.SaveType == SaveType.Quicksave)
                    {
                        if (_quickSave != null)
                        {
                            if (_quickSave.SaveCreated.dateTime > ppSavegameMetaData.SaveCreated.dateTime)
                            {
                                savesPendingDelete.Add(ppSavegameMetaData);
                            }
                            else
                            {
                                savesPendingDelete.Add(_quickSave);
                                _quickSave = ppSavegameMetaData;
                            }
                        }
                        else
                        {
                            _quickSave = ppSavegameMetaData;
                        }
                    }

                    // Autosaves are reduced to one with the same newest-wins rule as quicksaves.
                    if (ppSavegameMetaData.SaveType == SaveType.Autosave)
                    {
                        if (AutoSave != null)
                        {
                            if (AutoSave.SaveCreated.dateTime > ppSavegameMetaData.SaveCreated.dateTime)
                            {
                                savesPendingDelete.Add(ppSavegameMetaData);
                            }
                            else
                            {
                                savesPendingDelete.Add(AutoSave);
                                AutoSave = ppSavegameMetaData;
                            }
                        }
                        else
                        {
                            AutoSave = ppSavegameMetaData;
                        }
                    }
                }
            }

            // The first set gathers every system save name that some save still references. The
            // second gathers saves whose geoscape system save no longer exists.
            HashSet<string> allDependenciesToTacticalGames = new HashSet<string>();
            HashSet<string> savesWithMissingDependencies = new HashSet<string>();
            // Second pass: rebuild the dependency map from each save's own stored dependency, and
            // check that the named system saves are present.
            foreach (var i in _allSavesNoScreenshotsMap)
            {
                if (i.Value.TacticalSaveDependency.IsEmpty == false)
                {
                    var dependency = i.Value.TacticalSaveDependency;
                    if (!_dependenciesToTacticalGames.ContainsKey(dependency))
                    {
                        _dependenciesToTacticalGames[dependency] = new HashSet<string>();
                    }
                    _dependenciesToTacticalGames[dependency].Add(i.Value.Name);
                    if (!allDependenciesToTacticalGames.Contains(dependency.CorrespondingGeoscapeSave))
                    {
                        allDependenciesToTacticalGames.Add(dependency.CorrespondingGeoscapeSave);
                    }
                    if (!allDependenciesToTacticalGames.Contains(dependency.CorrespondingRestartSave))
                    {
                        allDependenciesToTacticalGames.Add(dependency.CorrespondingRestartSave);
                    }

                    if (!string.IsNullOrWhiteSpace(dependency.CorrespondingGeoscapeSave) && !_allSavesNoScreenshotsMap.ContainsKey(dependency.CorrespondingGeoscapeSave))
                    {
                        if (HideSystemSaves)
                        {
                            //breaking old broken saves somehow
                            Debug.LogError("SAVE OPERATION: ERROR - missing CorrespondingGeoscapeSave '" + dependency.CorrespondingGeoscapeSave +
                                "' of " + i.Value.Name + "! Save will not be allowed to load!");
                            savesWithMissingDependencies.Add(i.Value.Name);
                        }
                        else
                        {
                            //we allow to see system saves, so we're allowing broken saves in too
                            Debug.LogError("SAVE OPERATION: ERROR - missing CorrespondingGeoscapeSave '" + dependency.CorrespondingGeoscapeSave +
                                "' of " + i.Value.Name + "! Save will be allowed to load because set_system_saves_shown is set from config!");
                        }
                    }

                    // A missing restart save is only logged; the save stays loadable, and
                    // HasRestartSave will simply be false for it.
                    if (!string.IsNullOrWhiteSpace(dependency.CorrespondingRestartSave) && !_allSavesNoScreenshotsMap.ContainsKey(dependency.CorrespondingRestartSave))
                    {
                        Debug.LogError("SAVE OPERATION: ERROR - missing CorrespondingRestartSave '" + dependency.CorrespondingRestartSave +
                            "' of " + i.Value.Name + "! Save will be allowed to load if it has CorrespondingGeoscapeSave, though!");
                    }
                }
            }

            if (DeleteRedundantSaves)
            { 
                foreach (KeyValuePair<string, PPSavegameMetaData> pair in _allSavesNoScreenshotsMap)
                {
                    Debug.Log("SAVE OPERATION:" + "Savegame at start: " + pair.Value.Name);
                    // A CurrentGeoscape or CurrentRestart save that no saved game names as a
                    // dependency is surplus, so it joins the quicksave and autosave duplicates in
                    // the deletion set.
                    if (pair.Value.SaveType == SaveType.CurrentGeoscape || pair.Value.SaveType == SaveType.CurrentRestart)
                    {
                        if (allDependenciesToTacticalGames.Contains(pair.Value.Name) == false)
                        {
                            savesPendingDelete.Add(pair.Value);
                        }
                    }
                }

                // not in use, not needed, not a main menu load option - delete on load complete
                foreach (PPSavegameMetaData gameMetaData in savesPendingDelete)
                {
                    if (savesWithMissingDependencies.Contains(gameMetaData.Name))
                    {
                        savesWithMissingDependencies.Remove(gameMetaData.Name); //if a game has no dependencies - they are not missing, it's just a orphan dependency
                    }
                    yield return Timing.Current.Call(DeleteSaveGame(gameMetaData));
                }
            }

            //and even after all above, bad saves shouldn't be loadable
            foreach (string badSave in savesWithMissingDependencies)
            {
                _allSavesNoScreenshotsMap.Remove(badSave);
            }
        }

        [ConsoleCommand(Command = "set_system_saves_shown", Description = "(enable) Should display system saves in load menu (and don't delete them).")]
        public static void SetSystemSavesShown(IConsole console, bool enable)
        {
            DeleteRedundantSaves = !enable;
            HideSystemSaves = !enable;
        }

        /// <summary>
        /// Writes the geoscape state as a hidden system save before a tactical mission. It then
        /// starts a new CurrentGameDependency that points at it, so later saves made in the mission
        /// are tied to it.
        /// </summary>
        public IEnumerator<NextUpdate> SaveCurrentGeoscape()
        {

            // Any exception thrown while this coroutine runs is turned into an error dialog
            // through OnSaveLoadException, instead of being passed up.
            Timing.CurrentUpdateable.CatchException = (upd, ex) => {
                PhoenixSaveManager saveManager = GameUtl.GameComponent<PhoenixGame>().SaveManager;
                saveManager.OnSaveLoadException(saveManager.Serializer.ErrorMsgOnSavingCurrentGeosacpe.Localize(null), ex);
                return UpdateableExceptionAction.CatchException;
            };

            GeoLevelController geoLevelController = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            UnityDateTime gameTime = (UnityDateTime)geoLevelController.Timing.Now.DateTime;
            // The name comes from the in-game date. EnsureUnique adds "_1" if a system save from
            // the same moment already exists.
            string saveName = "CurrentGeoscape_" + gameTime.StringDateTime;
            saveName = EnsureUnique(saveName);

            PPSavegameMetaData saveData = new PPSavegameMetaData(saveName, Serializer.SavegameVersion, _currentGameId, saveName,
                gameTime.dateTime, GeoscapeLocationName, null, SaveType.CurrentGeoscape, new TacticalSaveDependency(), geoLevelController.CurrentDifficultyLevel, _enabledDlc);

            ByRef<bool> written = new ByRef<bool>(false);
            yield return Timing.Current.Call(SaveGame(saveData, SerializationComponent.DefaultExtension, written, false));

            //mark empty
            CurrentGameDependency = new TacticalSaveDependency();
            CurrentGameDependency.CorrespondingGeoscapeSave = saveName;
            Debug.Log("SAVE OPERATION:" + "CorrespondingGeoscapeSave is now " + saveName);
        }

        /// <summary>
        /// Writes a restart point only once per dependency. If a restart name is already recorded,
        /// nothing is written, so restarting a mission reuses the same save.
        /// </summary>
        public IEnumerator<NextUpdate> SaveCurrentRestartIfNone()
        {
            if (string.IsNullOrWhiteSpace(CurrentGameDependency.CorrespondingRestartSave) == false)
            {
                yield break;
            }

            Timing.CurrentUpdateable.CatchException = (upd, ex) => {
                PhoenixSaveManager saveManager = GameUtl.GameComponent<PhoenixGame>().SaveManager;
                saveManager.OnSaveLoadException(saveManager.Serializer.ErrorMsgOnSavingTacticalRestart.Localize(null), ex);
                return UpdateableExceptionAction.CatchException;
            };

            UnityDateTime dependencyTime = new UnityDateTime(); 
            if (string.IsNullOrWhiteSpace(CurrentGameDependency.CorrespondingGeoscapeSave) == false)
            {
                // The restart save takes the in-game time of the recorded geoscape save. This
                // indexer requires that save to still be in the catalogue. With no geoscape save
                // recorded, a default UnityDateTime is used.
                dependencyTime = _allSavesNoScreenshotsMap[CurrentGameDependency.CorrespondingGeoscapeSave].IngameTime;
            }
            string saveName = "CurrentRestart_" + dependencyTime.StringDateTime;
            saveName = EnsureUnique(saveName);

            GameDifficultyLevelDef difficultyDef = null;
            PPSavegameMetaData metaData;
            // The difficulty is copied from the geoscape system save when it can be found;
            // otherwise it stays null.
            if (CurrentGameDependency.CorrespondingGeoscapeSave != null && _allSavesNoScreenshotsMap.TryGetValue(CurrentGameDependency.CorrespondingGeoscapeSave, out metaData))
            {
                difficultyDef = metaData.DifficultyDef;
            }

            PPSavegameMetaData saveData = new PPSavegameMetaData(saveName, Serializer.SavegameVersion, _currentGameId, saveName,
                dependencyTime.dateTime, GeoscapeLocationName, null, SaveType.CurrentRestart, new TacticalSaveDependency(), difficultyDef, _enabledDlc);

            ByRef<bool> written = new ByRef<bool>(false);
            yield return Timing.Current.Call(SaveGame(saveData, SerializationComponent.DefaultExtension, written, false));

            // The name is recorded whatever the write result, so HasRestartSave still checks the
            // catalogue before a restart is offered.
            CurrentGameDependency.CorrespondingRestartSave = saveName;
            Debug.Log("SAVE OPERATION:" + "CorrespondingRestartSave is now " + saveName);
        }

        /// <summary>
        /// Attaches the tactical mission's result to the recorded geoscape save's parameters, so
        /// the geoscape level built from it receives the outcome. The geoscape save must still be
        /// in the catalogue.
        /// </summary>
        public LevelSceneBinding LoadCurrentGeoscape(TacticalGameResult result)
        {
            PPSavegameMetaData saveData = _allSavesNoScreenshotsMap[CurrentGameDependency.CorrespondingGeoscapeSave];
            ((GeoscapeGameParams)saveData.LevelSceneBinding.LevelParams).LastTacticalGameResult = result;
            return saveData.GetLevelSceneBindingToLoad();
        }

        public void LoadCurrentRestart()
        {
            PPSavegameMetaData saveData = _allSavesNoScreenshotsMap[CurrentGameDependency.CorrespondingRestartSave];
            // Started as a separate coroutine without waiting; the full LoadGame path runs,
            // including the compatibility check and the level switch.
            _timing.Start(_game.SaveManager.LoadGame(saveData), null);
        }

        /// <summary>
        /// Prepares state for the recorded restart save and returns its metadata as the coroutine
        /// result, without finishing the current level. An incompatible save ends with no result.
        /// </summary>
        public IEnumerator<NextUpdate> GetCurrentRestart()
        {
            PPSavegameMetaData restartSave = _allSavesNoScreenshotsMap[CurrentGameDependency.CorrespondingRestartSave];
            if (Serializer.IsCompatible(restartSave) == false)
            {
                Debug.LogError("Cannot load incompatible saved game " + restartSave.Name);
                yield break;
            }

            yield return Timing.Current.Call(PrepareLoadGame(restartSave));

            yield return NextUpdate.FinishWithResult(restartSave);
        }

        /// <summary>
        /// The autosave is written before the mission's system saves are removed, so a fresh save
        /// is on disk before they go. In Ironman mode the autosave becomes an Ironman save.
        /// </summary>
        public IEnumerator<NextUpdate> OnGeoscapeLoadedFromTactical()
        {
            PhoenixGame game = GameUtl.GameComponent<PhoenixGame>();

            yield return game.Timing.Call(AutosaveGame(), null);

            yield return game.Timing.Call(DeleteCurrentDependencies());

            CurrentGameDependency.Clear();
        }

        /// <summary>
        /// Ironman progress is written before leaving, provided a valid game id exists. The
        /// tactical system saves are then released as when returning from a mission.
        /// </summary>
        public IEnumerator<NextUpdate> OnGoingToMainMenu()
        {
            PhoenixGame game = GameUtl.GameComponent<PhoenixGame>();

            if (IsIronmanMode && _currentGameId.IsValid)
            {
                yield return game.Timing.Call(IronmanSave());
            }

            yield return game.Timing.Call(DeleteCurrentDependencies());

            CurrentGameDependency.Clear();

            // can't load Ironman save from main menu, just delete
            if (_currentIronmanSave != null)
            {
                _currentIronmanSave = null;
            }
        }

        /// <summary>
        /// Releases any leftover mission system saves before a tutorial mission, which starts with
        /// an empty dependency.
        /// </summary>
        public IEnumerator<NextUpdate> OnTutorialMissionStart()
        {
            yield return _timing.Call(DeleteCurrentDependencies());
            CurrentGameDependency.Clear();
        }

        /// <summary>
        /// Deletes the geoscape and restart system saves of the current dependency, but only when
        /// nothing refers to them. That means the dependency map is empty, or it holds this
        /// dependency with no saves. If other dependencies exist but this one is absent, nothing is
        /// deleted. In every case the current dependency is cleared.
        /// </summary>
        public IEnumerator<NextUpdate> DeleteCurrentDependencies()
        {
            if (DeleteRedundantSaves == false)
            {
                yield break;
            }

            // Example: a quicksave taken during the mission is registered under
            // CurrentGameDependency, so its set is non-empty and both system saves are kept for
            // that quicksave to load later.
            if (_dependenciesToTacticalGames.Any() == false || (_dependenciesToTacticalGames.ContainsKey(CurrentGameDependency) == true && _dependenciesToTacticalGames[CurrentGameDependency].Any() == false))
            {
                if (CurrentGameDependency.IsEmpty == false)
                {
                    PhoenixGame game = GameUtl.GameComponent<PhoenixGame>();
                    if (string.IsNullOrWhiteSpace(CurrentGameDependency.CorrespondingGeoscapeSave) == false)
                    {
                        // This indexer requires the recorded system save to still be in the
                        // catalogue.
                        PPSavegameMetaData save = _allSavesNoScreenshotsMap[CurrentGameDependency.CorrespondingGeoscapeSave];
                        if (save != null)
                        {
                            yield return game.Timing.Call(DeleteSaveGame(save));
                        }
                    }
                    if (string.IsNullOrWhiteSpace(CurrentGameDependency.CorrespondingRestartSave) == false)
                    {
                        PPSavegameMetaData save = _allSavesNoScreenshotsMap[CurrentGameDependency.CorrespondingRestartSave];
                        if (save != null)
                        {
                            yield return game.Timing.Call(DeleteSaveGame(save));
                        }
                    }
                }
            }

            CurrentGameDependency.Clear();
        }

        /// <summary>
        /// Ironman games replace the autosave with an Ironman save that carries no dependency.
        /// Other games write a fresh autosave and only then delete the previous one, so a failed
        /// write keeps the old autosave.
        /// </summary>
        public IEnumerator<NextUpdate> AutosaveGame()
        {
            PhoenixGame game = GameUtl.GameComponent<PhoenixGame>();
            if (IsIronmanMode)
            {
                yield return game.Timing.Call(IronmanSave(true));
                yield break;
            }

            GeoLevelController geoscape = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            UnityDateTime gameTime = (UnityDateTime)geoscape.Timing.Now.DateTime;

            Timing.CurrentUpdateable.CatchException = (upd, ex) => {
                PhoenixSaveManager saveManager = GameUtl.GameComponent<PhoenixGame>().SaveManager;
                saveManager.OnSaveLoadException(saveManager.Serializer.ErrorMsgOnSavingAutosave.Localize(null), ex);
                return UpdateableExceptionAction.CatchException;
            };

            // EnsureUnique gives "autosave_1" while the previous autosave still exists, but the
            // display name stays "autosave". After the old file is deleted, the next autosave can
            // use the plain name again.
            string saveName = AutosaveName;
            saveName = EnsureUnique(saveName);
            

            PPSavegameMetaData autosaveData = new PPSavegameMetaData(saveName, Serializer.SavegameVersion, _currentGameId, AutosaveName,
                gameTime.dateTime, GeoscapeLocationName, "", SaveType.Autosave, new TacticalSaveDependency(), geoscape.CurrentDifficultyLevel, _enabledDlc);

            ByRef<bool> written = new ByRef<bool>(false);
            yield return Timing.Current.Call(SaveGame(autosaveData, SerializationComponent.DefaultExtension, written, false));
            if (!written.Value)
            {
                Debug.LogError("Autosave failed!");
                yield break;
            }

            if (AutoSave != null)
            {
                yield return game.Timing.Call(DeleteSaveGame(AutoSave));
            }

            AutoSave = autosaveData;
        }

        /// <summary>
        /// Removes a save from the catalogue and from disk. If it was the last save referring to a
        /// tactical dependency that is not the current one, that dependency's geoscape and restart
        /// system saves are deleted too.
        /// </summary>
        public IEnumerator<NextUpdate> DeleteSaveGame(PPSavegameMetaData ppSaveGameChosen)
        {
            _allSavesNoScreenshotsMap.Remove(ppSaveGameChosen.Name);
            // If the newest save is being removed, LatestSave is found again by scanning the
            // remaining loadable entries for the latest SaveCreated, or set to null if none are
            // left.
            if (LatestSave?.Name == ppSaveGameChosen.Name)
            {
                LatestSave = null;
                foreach (PPSavegameMetaData ppSavegameMetaData in _allSavesNoScreenshotsMap.Values)
                {
                    if (ppSavegameMetaData.IsLoadable())
                    {
                        if (LatestSave == null || LatestSave.SaveCreated.dateTime < ppSavegameMetaData.SaveCreated.dateTime)
                        {
                            LatestSave = ppSavegameMetaData;
                        }
                    }
                }
            }

            List<PPSavegameMetaData> savesToDelete = new List<PPSavegameMetaData>();
            if (ppSaveGameChosen.TacticalSaveDependency.IsEmpty == false)
            {
                // This indexer requires the dependency to be a key in the map, which OnNewUser and
                // SaveGame arrange for saves they have seen.
                _dependenciesToTacticalGames[ppSaveGameChosen.TacticalSaveDependency].Remove(ppSaveGameChosen.Name);
                TacticalSaveDependency dependencyOfCurrentSave = ppSaveGameChosen.TacticalSaveDependency;
                // The current mission's system saves are never deleted here, even when no saves
                // refer to them any more, because the mission may still need them.
                if (CurrentGameDependency.IsEmpty || CurrentGameDependency != dependencyOfCurrentSave)
                {
                    if (!_dependenciesToTacticalGames[dependencyOfCurrentSave].Any())
                    {
                        Debug.Log("SAVE OPERATION:" + "deleting dependencies of " + ppSaveGameChosen.Name);
                        if (dependencyOfCurrentSave.CorrespondingGeoscapeSave == null)
                        {
                            Debug.LogError(ppSaveGameChosen.Name + " has no CorrespondingGeoscapeSave, a gym/tutorial save?");
                        }
                        else
                        {
                            if (_allSavesNoScreenshotsMap.ContainsKey(dependencyOfCurrentSave.CorrespondingGeoscapeSave))
                            {
                                savesToDelete.Add(_allSavesNoScreenshotsMap[dependencyOfCurrentSave.CorrespondingGeoscapeSave]);
                            }
                            else
                            {
                                Debug.LogError("dependency " + dependencyOfCurrentSave.CorrespondingGeoscapeSave + " not found!");
                            }
                        }

                        // A missing or null restart name is logged but does not stop the geoscape
                        // save from being deleted.
                        if (dependencyOfCurrentSave.CorrespondingRestartSave != null && _allSavesNoScreenshotsMap.ContainsKey(dependencyOfCurrentSave.CorrespondingRestartSave))
                        {
                            savesToDelete.Add(_allSavesNoScreenshotsMap[dependencyOfCurrentSave.CorrespondingRestartSave]);
                        }
                        else
                        {
                            Debug.LogError("dependency " + dependencyOfCurrentSave.CorrespondingRestartSave + " not found!");
                        }
                    }
                }
            }

            ByRef<bool> deleted = new ByRef<bool>(false);
            // The chosen save is deleted first and its orphaned system saves afterwards. The same
            // ByRef is reused for each result, and a failure is logged without stopping the loop.
            yield return Timing.Current.Call(Serializer.DeleteSavegame(ppSaveGameChosen, deleted), null);
            if (!deleted.Value)
            {
                Debug.LogError("Deleting save game failed!");
            }

            foreach (PPSavegameMetaData save in savesToDelete)
            {
                yield return Timing.Current.Call(Serializer.DeleteSavegame(save, deleted), null);
                if (!deleted.Value)
                {
                    Debug.LogError("Deleting save game failed!");
                }
            }
        }

        /// <summary>
        /// With autosaveSubstitute set, the save is written with a cleared dependency, as
        /// AutosaveGame needs. After a successful write, the previous Ironman save is deleted and
        /// this one is tracked instead.
        /// </summary>
        public IEnumerator<NextUpdate> IronmanSave(bool autosaveSubstitute = false)
        {
            if (!IsIronmanMode)
            {
                Debug.LogError("IronmanSave called for not Ironman game!");
                yield break;
            }

            if (_saveInProgress)
            {
                Debug.LogWarning("IronmanSave called while saving in progress");
                yield break;
            }

            _saveInProgress = true;
            Timing.CurrentUpdateable.CatchException = (upd, ex) => {
                PhoenixSaveManager saveManager = GameUtl.GameComponent<PhoenixGame>().SaveManager;
                saveManager.OnSaveLoadException(saveManager.Serializer.ErrorMsgOnSavingQuicksave.Localize(null), ex);
                _saveInProgress = false;
                return UpdateableExceptionAction.CatchException;
            };

            UnityDateTime gameTime = CurrentTime;
            GeoLevelController geoscape = GameUtl.CurrentLevel()?.GetComponent<GeoLevelController>();
            // The time is taken from the first source available: CurrentTime, then the geoscape
            // clock, then the tactical GlobalTime, and last a default value.
            if (gameTime == null)
            {
                if (geoscape == null)
                {
                    TacticalGameParams tacParams = GameUtl.CurrentLevel().LevelParams as TacticalGameParams;
                    if (tacParams == null)
                    {
                        gameTime = new UnityDateTime(); // should not happen
                    }
                    else
                    {
                        gameTime = tacParams.GlobalTime;
                    }
                }
                else
                {
                    gameTime = (UnityDateTime)geoscape.Timing.Now.DateTime;
                }
            }

            PhoenixGame game = GameUtl.GameComponent<PhoenixGame>();

            // The name is based on the game's start index. While the old save exists, EnsureUnique
            // gives "ironman_save_5_1" for game 5. That old save is then deleted, so the next
            // write gets "ironman_save_5" again, and the two names take turns.
            string saveName = "ironman_save_" + _currentGameId.GameStartedIndex;
            saveName = EnsureUnique(saveName);
            

            TacticalSaveDependency dependency = CurrentGameDependency;
            if (autosaveSubstitute)
            {
                dependency.Clear();
            }

            PPSavegameMetaData ironmanSaveData = new PPSavegameMetaData(saveName, Serializer.SavegameVersion, _currentGameId,
                "ironman_save_" + _currentGameId.GameStartedIndex, gameTime.dateTime, GeoscapeLocationName, "", SaveType.Ironman, dependency, geoscape?.CurrentDifficultyLevel, _enabledDlc);

            ByRef<bool> written = new ByRef<bool>(false);
            yield return Timing.Current.Call(SaveGame(ironmanSaveData, SerializationComponent.DefaultExtension, written, true));
            if (!written.Value)
            {
                Debug.LogError("ironman saving failed!");
                _saveInProgress = false;
                yield break;
            }

            if (_currentIronmanSave != null)
            {
                yield return game.Timing.Call(DeleteSaveGame(_currentIronmanSave));
            }
            _currentIronmanSave = ironmanSaveData;
            _saveInProgress = false;
        }

        /// <summary>
        /// Refused in Ironman games, when save/load is disabled, or while another save is in
        /// progress. Like autosave, the new file is written before the old quicksave is deleted.
        /// </summary>
        public IEnumerator<NextUpdate> QuickSave()
        {
            if (!IsSaveLoadEnabled || IsIronmanMode)
            {
                yield break;
            }

            if (_saveInProgress)
            {
                Debug.LogWarning("QuickSave called while in progress");
                yield break;
            }

            _saveInProgress = true;
            Timing.CurrentUpdateable.CatchException = (upd, ex) => {
                PhoenixSaveManager saveManager = GameUtl.GameComponent<PhoenixGame>().SaveManager;
                saveManager.OnSaveLoadException(saveManager.Serializer.ErrorMsgOnSavingQuicksave.Localize(null), ex);
                _saveInProgress = false;
                return UpdateableExceptionAction.CatchException;
            };

            GeoLevelController geoscape = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            UnityDateTime gameTime = CurrentTime;
            if (gameTime == null)
            {
                if (geoscape == null)
                {
                    gameTime = new UnityDateTime(); // should not happen
                }
                else
                {
                    gameTime = (UnityDateTime)geoscape.Timing.Now.DateTime;
                }
            }

            string locationName;
            // In a tactical mission, the mission's global time and location replace the time
            // chosen above, including CurrentTime.
            TacticalGameParams tacParams = GameUtl.CurrentLevel().LevelParams as TacticalGameParams;
            if (tacParams != null)
            {
                gameTime = tacParams.GlobalTime;
                locationName = tacParams.LocationName;
            }
            else
            {
                locationName = GeoscapeLocationName;
            }

            PhoenixGame game = GameUtl.GameComponent<PhoenixGame>();

            // While the old quicksave exists the file becomes "quicksave_1". The old file is then
            // deleted, so the next quicksave can use "quicksave" again. The display name passed to
            // the metadata is always the plain one.
            string saveName = QuicksaveName;
            saveName = EnsureUnique(saveName);
            

            PPSavegameMetaData quicksaveData = new PPSavegameMetaData(saveName, Serializer.SavegameVersion, _currentGameId, QuicksaveName,
                gameTime.dateTime, locationName, "", SaveType.Quicksave, CurrentGameDependency, geoscape?.CurrentDifficultyLevel, _enabledDlc);

            ByRef<bool> written = new ByRef<bool>(false);
            yield return Timing.Current.Call(SaveGame(quicksaveData, SerializationComponent.DefaultExtension, written, true));
            if (!written.Value)
            {
                Debug.LogError("quick saving failed!");
                _saveInProgress = false;
                yield break;
            }

            if (_quickSave != null)
            {
                yield return game.Timing.Call(DeleteSaveGame(_quickSave));
            }
            _quickSave = quicksaveData;
            _saveInProgress = false;
        }

        /// <summary>
        /// Writes a manual save with the curtain shown. Only the stored name is made unique, so a
        /// taken name such as "base" is stored as "base_1" but keeps "base" as its display name.
        /// The write result is not checked.
        /// </summary>
        public IEnumerator<NextUpdate> SaveWithName(string saveName, string extension)
        {
            if (_game?.CurrentLevel?.GetComponent<ISavegameProvider>() == null)
            {
                yield break;
            }

            UnityDateTime gameTime = CurrentTime;

            GeoLevelController geoscape = GameUtl.CurrentLevel()?.GetComponent<GeoLevelController>();
            if (gameTime == null)
            {
                if (geoscape == null)
                {
                    gameTime = new UnityDateTime();
                }
                else
                {
                    gameTime = (UnityDateTime)geoscape.Timing.Now.DateTime;
                }
            }

            string locationName = GeoscapeLocationName;
            SaveType saveType = SaveType.ManualSave;

            PPSavegameMetaData saveData = new PPSavegameMetaData(EnsureUnique(saveName), Serializer.SavegameVersion, _currentGameId, saveName,
                gameTime.dateTime, locationName, "", saveType, CurrentGameDependency, geoscape?.CurrentDifficultyLevel, _enabledDlc);

            ByRef<bool> result = new ByRef<bool>(false);
            yield return Timing.Current.Call(SaveGame(saveData, extension, result, true));
        }

        /// <summary>
        /// Loading is refused when save/load is disabled, while a save is in progress, or when no
        /// quicksave is tracked; the last case is logged only on request.
        /// </summary>
        public IEnumerator<NextUpdate> QuickLoad(bool logErrorOnNoQuicksave = false)
        {
            if (!IsSaveLoadEnabled)
            {
                yield break;
            }

            if (_saveInProgress)
            {
                Debug.LogError("QuickLoad called while QuickSave in progress");
                yield break;
            }

            if (!CanQuickLoad())
            {
                if (logErrorOnNoQuicksave)
                {
                    Debug.LogError("Quickload called with no qicksave present");
                }
                yield break;
            }

            yield return Timing.Current.Call(LoadGame(_quickSave));
        }

        /// <summary>
        /// Checks compatibility, prepares manager state, then hands the metadata to the game to
        /// finish the current level and load the save.
        /// </summary>
        public IEnumerator<NextUpdate> LoadGame(PPSavegameMetaData metaData)
        {           
            if (!Serializer.IsCompatible(metaData))
            {
                Debug.LogError("Cannot load incompatible saved game " + metaData.Name);
                yield break;
            }
            if (metaData.SaveType == SaveType.Autosave || metaData.SaveType == SaveType.Ironman) //those save types shouldn't have pending changes on save - they're parsed here 
            {
                ByRef<SavegameMetaData> metaDataFromFile = new ByRef<SavegameMetaData>(null);
                TimeSlice serializeSlice = new TimeSlice(Serializer.SerializeTimeSlice);
                // The metadata is read again from the file. The cached copy is replaced only if
                // the read returns a compatible PPSavegameMetaData; otherwise the cached one is
                // used.
                yield return Timing.Current.Call(Serializer.ReadMetaData(metaData.Path, metaDataFromFile, serializeSlice));
                if (metaDataFromFile.Value != null)
                {
                    if (metaDataFromFile.Value is PPSavegameMetaData && Serializer.IsCompatible(metaDataFromFile.Value))
                    {
                        metaData = metaDataFromFile.Value as PPSavegameMetaData;
                    }
                }
            }

            yield return Timing.Current.Call(PrepareLoadGame(metaData));

            _game.FinishLevelAndLoadGame(metaData);
        }

        /// <summary>
        /// Runs before a level change. It saves the running Ironman game first, switches the
        /// current tactical dependency, and then takes game id, difficulty and DLC from the save
        /// being loaded.
        /// </summary>
        private IEnumerator<NextUpdate> PrepareLoadGame(PPSavegameMetaData metaData)
        {
            if (IsIronmanMode && _currentGameId.IsValid)
            {
                // IronmanSave deletes the tracked save and tracks a new one. So when the player
                // loads the tracked save itself, the load is redirected to the copy just written.
                bool loadingCurrentGame = _currentIronmanSave != null && _currentIronmanSave == metaData;
                yield return Timing.Current.Call(IronmanSave());
                if (loadingCurrentGame)
                {
                    metaData = _currentIronmanSave;
                }
            }

            Debug.Log("SAVE OPERATION:" + "Loading game... " + metaData.Name);

            // A CurrentRestart load keeps the mission's dependency so the restart can be used
            // again. Any other load with a different dependency releases the old system saves
            // before adopting the new ones.
            if (metaData.SaveType != SaveType.CurrentRestart && CurrentGameDependency != metaData.TacticalSaveDependency)
            {
                yield return Timing.Current.Call(DeleteCurrentDependencies());

                CurrentGameDependency = metaData.TacticalSaveDependency;
                if (string.IsNullOrWhiteSpace(CurrentGameDependency.CorrespondingRestartSave) == false)
                {
                    Debug.Log("SAVE OPERATION:" + "CorrespondingRestartSave is now " + CurrentGameDependency.CorrespondingRestartSave);
                }
                if (string.IsNullOrWhiteSpace(CurrentGameDependency.CorrespondingGeoscapeSave) == false)
                {
                    Debug.Log("SAVE OPERATION:" + "CorrespondingGeoscapeSave is now " + CurrentGameDependency.CorrespondingGeoscapeSave);
                }
            }

            // The LatestLoad setter already copies the game id and updates the Ironman flag; the
            // lines below also set difficulty, DLC list and the tracked Ironman save.
            LatestLoad = metaData;
            _currentGameId = metaData.GameId;
            _currentDifficulty = metaData.DifficultyDef;
            // A missing DLC list in older metadata becomes an empty array.
            _enabledDlc = metaData.EnabledDlc ?? new EntitlementDef[0];
            if (metaData.SaveType == SaveType.Ironman)
            {
                _currentIronmanSave = metaData;
            }
        }

        /// <summary>
        /// Clears the last load, which also sets the current game id to PPGameId.Invalid through
        /// the property setter.
        /// </summary>
        public void OnReturnToMainMenu()
        {
            LatestLoad = null;
        }

        /// <summary>
        /// Hides any loading curtain that a failed save left up, logs the error, and shows a modal
        /// OK dialog with the given localized text. The message box is fetched once and then
        /// reused.
        /// </summary>
        public void OnSaveLoadException(string contextText, Exception ex)
        {
            GameUtl.GetInGameLoadingCurtain().HideCurtain();
            if (_confirmationBox == null)
            {
                _confirmationBox = GameUtl.GetMessageBox();
            }

            Debug.LogError("Showing modal  with message:" + contextText + " for error:" + ex.Message);
                _confirmationBox.ShowModal(contextText, 
                MessageBoxIcon.Error, 
                MessageBoxButtons.OK, 
                OnExceptionResult, 
                this, 
                MessageBox.DialogMode.DialogBox);
        }

        void OnExceptionResult(MessageBoxCallbackResult res)
        {

        }
    }
}
