/*
 * Drives the game's top-level flow as a chain of coroutines: StartGame picks a starting coroutine
 * from the type of the scene's level params, and StartGameCrt runs it as the single game
 * coroutine, replacing any previous one. Each level runs through RunGameLevel, which loads the
 * scene and then waits until FinishLevel stores a result in _levelResult and pulses
 * _finishLevelMonitor. The menu, tutorial, tactical and geoscape coroutines read that shared
 * result and choose the next level from it. A quit, load or return-to-menu result restarts the
 * menu coroutine, which stops the one that was running. A helper coroutine also sets the physics
 * step from recent PushFasterPhysics requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Achievements;
using Base.Assets;
using Base.Audio;
using Base.Build;
using Base.Core;
using Base.Defs;
using Base.Input;
using Base.Levels;
using Base.Platforms;
using Base.ShaderControls;
using Base.Serialization;
using Base.Utils;
using Base.Utils.Dbg;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Game.LevelParams.Defs;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Common.Saves;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using Random = System.Random;

namespace PhoenixPoint.Common.Game
{
	/// <summary>
	/// Root component of Phoenix Point game
	/// </summary>
	public class PhoenixGame : Base.Core.Game
	{
		/// <summary>
		/// Console-settable override: when it names an existing MenuLevelParamsDef, MenuCrt uses
		/// that def's params instead of building a default set from Def.GameModeDefs.
		/// </summary>
		[ConsoleVariable(Alias = "override_menu",
			Description = "Name of a MenuLevelParamsDef instance to be used in the menu scene")]
		public static string OverrideMenuParamsDefName = null;

		/// <summary>
		/// Replaced with a new instance on every user change by CreateSaveManager; the first one is
		/// built in FirstRunCrt before any game coroutine runs, so members that read it without a
		/// null check depend on that order.
		/// </summary>
		private PhoenixSaveManager _saveManager;
		private Platform _platform;
		/// <summary>
		/// The one running game coroutine; null means the game is not running, and its OnStop
		/// handler clears it.
		/// </summary>
		private IUpdateable _gameCrt;
		/// <summary>
		/// Written by FinishLevel just before the monitor pulse, and read by RunGameLevel and the
		/// flow coroutines once the level ends; it is never cleared between levels.
		/// </summary>
		private ILevelParams _levelResult;
		/// <summary>
		/// Pulsed by FinishLevel; RunGameLevel waits on it to learn that the current level is done.
		/// </summary>
		private IUpdateableMonitor _finishLevelMonitor;

		/// <summary>
		/// Set only while StartGameCrt stops a coroutine it is replacing, so the OnStop handler
		/// skips QuitGame for that stop.
		/// </summary>
		private bool _suspendQuitOnGameCrtStop;

		private LevelSwitchCurtainController _curtain;
		private InputController _input;

		/// <summary>
		/// Makes sure the first coroutine started is wrapped in FirstRunCrt exactly once.
		/// </summary>
		private bool _firstRun = true;

		public PhoenixGameDef Def => (PhoenixGameDef)BaseDef;

		public bool IsRunning => _gameCrt != null;

		/// <summary>
		/// Reads _saveManager without a null check, so it needs the save manager that FirstRunCrt
		/// creates.
		/// </summary>
		public PPGameId CurrentPPGameId => _saveManager.CurrentGameId;

		public GameDifficultyLevelDef CurrentDifficulty => _saveManager?.CurrentDifficulty;

		public System.DateTime CurrentGameTime => GetCurrentGameTime();
		public PhoenixSaveManager SaveManager => _saveManager;
		public OptionsComponent OptionsComponent { get; protected set; }

		/// <summary>
		/// Resolved lazily from the PlatformComponent on first access and cached.
		/// </summary>
		public Platform Platform => _platform ?? (_platform = GetComponent<PlatformComponent>().Platform);
		public AchievementTracker Achievments { get; private set; }
		public AssetsReferencesLoader AssetsLoader { get; private set; }


		public bool IsLivingWeaponsDlcEnabled
		{
			get { return IsDlcEnabled(Def.LivingWeaponsDlc); }
		}

		public bool IsBloodAndTitaniumDlcEnabled {
			get { return IsDlcEnabled(Def.BloodAndTitaniumDlc); }
		}

		public bool IsLegacyOfTheAncientsDlcEnabled {
			get { return IsDlcEnabled(Def.LegacyOfTheAncientsDlc); }
		}

		public bool IsFesteringSkiesDlcEnabled {
			get { return IsDlcEnabled(Def.FesteringSkiesDlc); }
		}

		/// <summary>
		/// Sets up component references; OptionsComponent is set to save on every change, and
		/// PlayedGameIntro is reset at each start.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();

			_curtain = GetComponent<LevelSwitchCurtainController>();
			var serializationComponent = GetComponent<SerializationComponent>();
			_input = GetComponent<InputController>();

			this.OptionsComponent = this.GetComponent<OptionsComponent>();
			this.OptionsComponent.SaveOnSet = true;
			this.OptionsComponent.PlayedGameIntro = false;

			AssetsLoader = new AssetsReferencesLoader();
		}

		/// <summary>
		/// True only if the entitlement is in the current save manager's enabled set, so the answer
		/// can change when a user change creates a new save manager.
		/// </summary>
		public bool IsDlcEnabled(EntitlementDef dlc)
		{
			return _saveManager.EnabledDlc.Contains(dlc);
		}

		/// <summary>
		/// Initialises the trackers and managers, registers platform user and joystick handlers
		/// when the platform needs user management, and then starts the game coroutine that matches
		/// the type of the scene's level params.
		/// </summary>
		protected override void StartGame(LevelSceneBinding levelSceneBinding)
		{
			Debug.Log($"====== GAME STARTED - {DateTime.Now} ======");

			Achievments =  GetComponent<AchievementTracker>();
			Achievments.Init(GetComponent<PlatformComponent>(), OptionsComponent);
			GetComponent<AudioManager>().Init();
			GetComponent<OptionsManager>().Init();
			GetComponent<ShaderQualityController>().Init();

			if (Platform.RequireUserManagement())
			{
				Platform.AddCurrentUserChangingHandler(UserChangedCallback, 1000);
				Platform.AddUserJoystickPairInvalidatedHandler(UserJoystickPairInvalidatedCallback, 1000);
				Platform.AddJoystickConnectionChangedHandler(JoystickConnectionChangedCallback, 0);
			}

			var isNightlyBuild = RuntimeBuildInfo.IsRunningFromSnapshotInternalNetwork();

			_finishLevelMonitor = Timing.CreateMonitor();

			// A boot scene either runs the normal intro-and-menu flow or, when GameToLoad names a
			// save, loads that save straight away.
			if (levelSceneBinding.LevelParams is BootLevelParams bootLevelParams)
			{
				if (String.IsNullOrEmpty(bootLevelParams.GameToLoad))
				{
					
					StartGameCrt(BootCrt());
				}
				else
				{
					StartGameCrt(LoadGameCrt(bootLevelParams.GameToLoad));
				}
				
			}
			else if (levelSceneBinding.LevelParams is MenuLevelParams)
			{
				StartGameCrt(MenuCrt());
			}
			else if (levelSceneBinding.LevelParams is TacticalGameParams)
			{
				StartGameCrt(TacticalGameCrt(levelSceneBinding));
			}
			else if (levelSceneBinding.LevelParams is GeoscapeGameParams)
			{
				StartGameCrt(GeoscapeGameCrt(levelSceneBinding, false));
			}
			else
			{
				// Any other params type cannot start the game, so startup fails here.
				throw new InvalidOperationException(
					$"Cannot start {this} from scene {SceneManager.GetActiveScene()}: Unknown LevelSceneBinding {levelSceneBinding}");
			}
		}

		/// <summary>
		/// Stopping _gameCrt fires its OnStop handler; since _suspendQuitOnGameCrtStop is false at
		/// this point, that handler can call QuitGame too.
		/// </summary>
		protected override void StopGame()
		{
			_gameCrt?.Stop();
			_gameCrt = null;
			Achievments?.Finish();
			Debug.Log($"====== GAME STOPPED - {DateTime.Now} ======");
		}

		/// <summary>
		/// The result must be stored before the pulse, because the pulse wakes RunGameLevel, which
		/// reads _levelResult immediately; a null result makes RunGameLevel return to its caller
		/// without switching flow.
		/// </summary>
		public void FinishLevel(ILevelParams result = null)
		{
			_levelResult = result;
			_finishLevelMonitor.Pulse();
		}

		public void FinishLevelAndLoadGame(int slotNumber)
		{
			FinishLevelAndLoadGame(_saveManager.GetSaveGameSlotName(slotNumber));
		}

		/// <summary>
		/// The curtain is dropped before the level finishes, so the load happens behind it.
		/// </summary>
		public void FinishLevelAndLoadGame(string gameName)
		{
			_curtain.DropCurtain(() =>
			{
				FinishLevel(new LoadSaveGameResult() {SaveGameName = gameName});
			});
		}

		public void FinishLevelAndLoadGame(PPSavegameMetaData gameData)
		{
			_curtain.DropCurtain(() =>
			{
				FinishLevel(gameData);
			});
		}

		public void FinishLevelAndQuitGame()
		{
			FinishLevel(new QuitGameResult() {QuitGame = true});
		}

		public void FinishLevelAndGoToLobby(MenuEnterReason menuEnterReason = MenuEnterReason.None)
		{
			FinishLevel(new QuitGameResult() { QuitGame = false, MenuEnterReason = menuEnterReason });
		}

		/// <summary>
		/// Drops the curtain, saves the current geoscape and then autosaves. If either step leaves
		/// an exception in Timing.LastException, it lifts the curtain again and rethrows. On
		/// success the curtain stays down.
		/// </summary>
		public IEnumerator<NextUpdate> SaveGeoscapeGameCrt()
		{
			yield return Timing.Call(_curtain.DropCurtainCrt());

			yield return Timing.Call(_saveManager.SaveCurrentGeoscape());

			if (Timing.LastException != null)
			{
				var ex = Timing.LastException;
				yield return Timing.Call(_curtain.LiftCurtainCrt());
				throw ex;
			}

			yield return Timing.Call(_saveManager.AutosaveGame());

			if (Timing.LastException != null)
			{
				var ex = Timing.LastException;
				yield return Timing.Call(_curtain.LiftCurtainCrt());
				throw ex;
			}
		}

		/// <summary>
		/// Sets the platform presence to the item whose id matches "PlayingPhoenixPoint", ignoring
		/// case; it does nothing for a null user or when the platform has no presence service.
		/// </summary>
		private IEnumerator<NextUpdate> SetDefaultUserPresence(UserData user)
		{
			if (user == null)
				yield break;

			var presence = Platform.GetPlatformPresence();
			if (presence == null)
				yield break;

			var playingPhoenixPointPresenceDef = GameUtl.GameComponent<PlatformComponent>().PlatformComponentDef
				.PresenceItems.FirstOrDefault(p => p.Id.Equals("PlayingPhoenixPoint", StringComparison.OrdinalIgnoreCase));
			if (playingPhoenixPointPresenceDef != null)
			{
				ByRef<bool> shownPopup = new ByRef<bool>(false);
				yield return Timing.Current.Call(presence.SetUserPresenceCrt(user, playingPhoenixPointPresenceDef, shownPopup));
			}
			else
				Diag.LogError("PhoenixGame.SetDefaultUserPresence() can't find default presence text def!");
		}

		/// <summary>
		/// With a user, or on platforms without user management, it loads options and sets presence
		/// as two coroutines awaited together; otherwise it clears options. In both cases it then
		/// builds a fresh save manager and reapplies gamepad and camera rotation settings, which
		/// come after the options step.
		/// </summary>
		private IEnumerator<NextUpdate> UserChangedCallback(Platform.UserJoystickPair newUserJoystick, Platform.UserJoystickPair prevUserJoystick)
		{
			if (newUserJoystick != null || !Platform.RequireUserManagement())
			{
				ByRef<bool> result = new ByRef<bool>(false);
				yield return Timing.Current.StartAndWaitFor(
					OptionsComponent.LoadOptions(result),
					SetDefaultUserPresence(newUserJoystick?.User)
				);
			}
			else
			{
				OptionsComponent.ClearOptions();
			}

			yield return Timing.Current.Call(CreateSaveManager());

			var inputController = GetComponent<InputController>();
			inputController.InitGamepadSettings();
			inputController.InitCameraRotationSettings();
		}

		/// <summary>
		/// Replaces the save manager outright and lets it prepare for the new user before any
		/// caller uses it.
		/// </summary>
		private IEnumerator<NextUpdate> CreateSaveManager()
		{
			_saveManager = new PhoenixSaveManager();
			var serializationComponent = GetComponent<SerializationComponent>();
			_saveManager.Init(serializationComponent, this);

			yield return Timing.Current.Call(_saveManager.OnNewUser());
		}

		/// <summary>
		/// An invalidated user/joystick pair resets the game back to the menu with UserSignedOut as
		/// the reason.
		/// </summary>
		private void UserJoystickPairInvalidatedCallback(Platform.UserJoystickPair userJoystick)
		{
			Diag.LogMessage("Requesting game reset on user invalidated");
			GetComponent<ResetGameOnUserChanged>().RequestGameReset(MenuEnterReason.UserSignedOut);
		}

		/// <summary>
		/// Only a disconnect of the current user's own joystick asks for a reconnect; connects and
		/// other joysticks are ignored.
		/// </summary>
		private void JoystickConnectionChangedCallback(PlatformInput.Joystick joystick, bool connected)
		{
			if (!connected)
			{
				if (joystick.Equals(Platform.GetCurrentUserJoystick()?.Joystick))
				{
					Diag.LogMessage("Requesting joystick reconnect on user joystick disconnected");
					GetComponent<ResetGameOnUserChanged>().RequestJoystickReconnect();
				}
			}
		}

		/// <summary>
		/// Plays the intro level with the loading screen hidden (skipped on the Linux player), then
		/// shows the loading screen again and hands control to the menu loop.
		/// </summary>
		private IEnumerator<NextUpdate> BootCrt()
		{
			_curtain.SetLoadingScreenVisible(false);

			var introLevel = Def.IntroLevelSceneDef;

			if (Application.platform != RuntimePlatform.LinuxPlayer)
			{
				yield return Timing.Call(RunGameLevel(introLevel.Binding));
			}

			_curtain.SetLoadingScreenVisible(true);

			yield return Timing.Call(MenuCrt());
		}

		/// <summary>
		/// StartGameCrt stops this coroutine and starts the menu loop with the saved level as its
		/// first binding, so nothing after that call matters.
		/// </summary>
		private IEnumerator<NextUpdate> LoadGameCrt(string gameName)
		{
			var metaData = new ByRef<SavegameMetaData>(null);
			yield return Timing.Call(_saveManager.GetSaveGame(gameName, metaData));

			var newBinding = metaData.Value.GetLevelSceneBindingToLoad();

			StartGameCrt(MenuCrt(newBinding));
		}

		/// <summary>
		/// After a level load error, unloads every loaded scene whose name does not contain the
		/// base scene name, one at a time, before the menu runs again.
		/// </summary>
		private IEnumerator<NextUpdate> MenuCrt(LevelSceneBinding initialBinding = null, MenuEnterReason menuEnterReason = MenuEnterReason.None)
		{
			if (menuEnterReason == MenuEnterReason.ErrorLoadingLevel)
			{
				var scenesToUnload = new List<Scene>();
				for (int i = 0, il = SceneManager.sceneCount; i < il; i++)
				{
					Scene scene = SceneManager.GetSceneAt(i);
					if (scene.isLoaded && !scene.name.Contains(GameDef.BaseScene.SceneName))
						scenesToUnload.Add(scene);
				}
				foreach (Scene scene in scenesToUnload)
				{
					AsyncOperation unloadSceneOperation = SceneManager.UnloadSceneAsync(scene);
					yield return Timing.Current.WaitFor(unloadSceneOperation);
				}
			}

			MenuLevelParams menuLevelParams = null;
			if (!String.IsNullOrEmpty(OverrideMenuParamsDefName))
			{
				MenuLevelParamsDef menuLevelParamsDef = GetComponent<DefRepository>().GetAllDefs<MenuLevelParamsDef>().FirstOrDefault(lpd => lpd.name == OverrideMenuParamsDefName);
				if (menuLevelParamsDef != null)
					menuLevelParams = menuLevelParamsDef.MenuLevelParams;
			}
			if (menuLevelParams == null)
				menuLevelParams = new MenuLevelParams() { GameModeDefs = Def.GameModeDefs };

			var menuLevelBinding = Def.MenuLevelSceneDef.Binding.CloneAndAddLevelParams(menuLevelParams);

			if (menuLevelBinding.LevelParams is MenuLevelParams mlp)
				mlp.EnterReason = menuEnterReason;

			// A non-null initialBinding skips the first menu visit and goes straight into that
			// level.
			LevelSceneBinding newLevelBinding = initialBinding;

			ILevelParams levelParams;
			// Each pass runs the menu unless a binding is already waiting, turns the menu result
			// into a binding, runs the matching game coroutine and then comes back to the menu.
			// Only params of an unknown type leave the loop, and they end in the exception below.
			while (true)
			{
				if (newLevelBinding == null)
				{
					yield return Timing.Call(RunGameLevel(menuLevelBinding));
					var result = this.GetLevelResult<ILevelParams>();

					// Only a new-game result or a savegame result yields a binding; any other menu
					// result leaves it null and throws below.
					if (result is PlayNewGameResult playGameResult)
					{
						newLevelBinding = playGameResult.LevelSceneBinding;
					}

					if (result is PPSavegameMetaData savegameMeta)
					{
						newLevelBinding = savegameMeta.LevelSceneBinding;
					}
				}

				if (newLevelBinding == null)
				{
					throw new InvalidOperationException(
						$"Invalid level params received from level ${Def.MenuLevelSceneDef}: ${GetLevelResult<ILevelParams>()}");
				}

				levelParams = newLevelBinding.LevelParams;

				// A savegame binding wraps the real level params, so they are unwrapped to pick
				// the game type while newLevelBinding keeps the whole savegame.
				var metaData = levelParams as PPSavegameMetaData;
				if (metaData != null)
				{
					levelParams = metaData.LevelSceneBinding.LevelParams;
				}

				if (levelParams is TutotiralGameParams tutotiralGameParams)
				{
					yield return Timing.Call(TutorialGameCrt(tutotiralGameParams.TutorialSceneBinding, tutotiralGameParams.GeoscapeSceneBinding));
				}
				else if (levelParams is TacticalGameParams)
				{
					// A tactical save that depends on a geoscape save, or a restart save, runs the
					// tactical level inside the geoscape loop so the campaign resumes afterwards;
					// other tactical params run on their own.
					if (metaData != null && (!metaData.TacticalSaveDependency.IsEmpty || metaData.SaveType == SaveType.CurrentRestart))
					{
						yield return Timing.Call(GeoscapeGameCrt(newLevelBinding, true));
					}
					else
					{
						yield return Timing.Call(TacticalGameCrt(newLevelBinding));
					}
				}
				else if (levelParams is PhoenixPoint.Common.Levels.Params.GeoscapeGameParams)
				{
					yield return Timing.Call(GeoscapeGameCrt(newLevelBinding, false));
				}
				else
				{
					break;
				}

				// Cleared so that the next pass shows the menu again.
				newLevelBinding = null;
			}

			throw new InvalidOperationException(
				$"Unknown level params received from level ${Def.MenuLevelSceneDef}: ${levelParams}");
		}

		/// <summary>
		/// Tells the save manager before each tutorial mission and before the geoscape that
		/// follows; for example, two tutorial bindings give three OnTutorialMissionStart calls.
		/// </summary>
		private IEnumerator<NextUpdate> TutorialGameCrt(
			List<LevelSceneBinding> tutorialSceneBindings,
			LevelSceneBinding geoscapeSceneBinding)
		{
			foreach (var tutorialBinding in tutorialSceneBindings)
			{
				yield return Timing.Call(SaveManager.OnTutorialMissionStart());
				yield return Timing.Call(TacticalGameCrt(tutorialBinding));
			}

			yield return Timing.Call(SaveManager.OnTutorialMissionStart());
			yield return Timing.Call(GeoscapeGameCrt(geoscapeSceneBinding, false));
		}

		/// <summary>
		/// Runs the tactical level, adjusting the physics step while it runs, and reloads it for as
		/// long as it ends with a RestartGameResult, using the current restart save for each retry.
		/// </summary>
		private IEnumerator<NextUpdate> TacticalGameCrt(LevelSceneBinding levelSceneBinding)
		{
			Debug.Log("====== Run Tactical Game ======");

			ILevelParams levelParams;
			while (true)
			{
				var physicsUpdateCrt = Timing.Start(AdaptivePhysicsRateCrt());
				yield return Timing.Call(RunGameLevel(levelSceneBinding));
				physicsUpdateCrt.Stop();

				levelParams = GetLevelResult<ILevelParams>();
				if (!(levelParams is RestartGameResult))
				{
					break;
				}

				yield return Timing.Call(_saveManager.GetCurrentRestart());
				// The restart save is read from Timing.LastResult, so it has to be read straight
				// after the call that produced it.
				var restartMeta = (PPSavegameMetaData)Timing.LastResult;
				levelSceneBinding = restartMeta.GetLevelSceneBindingToLoad();
			}

			// Picks an outcome level only when mappings are defined: a local faction in the Won
			// state maps to Victory, and any other state maps to Defeat. The matching level then
			// runs with the tactical result added to its params.
			if (Def.TacticalGameOutcomeToLevelMappings.Length != 0)
			{
				var tacticalResult = (TacticalGameResult)levelParams;
				var localPlayerOutcome =
					tacticalResult.LocalPlayerFactionState == TacFactionState.Won
						? TacticalGameOutcome.Victory
						: TacticalGameOutcome.Defeat;
				var tacticalLevel =
					Def.TacticalGameOutcomeToLevelMappings.FirstOrDefault(mapping =>
						mapping.Outcome == localPlayerOutcome).Level;
				if (tacticalLevel != null)
				{
					var binding = tacticalLevel.Binding.CloneAndAddLevelParams(tacticalResult);
					yield return Timing.Call(RunGameLevel(binding));
				}
			}
		}

		/// <summary>
		/// Runs the geoscape level in a loop. A tactical request runs the mission and then reloads
		/// the geoscape from the tactical result, a restart swaps in the new params, and an
		/// end-of-game outcome runs its mapped level and leaves. With runTacticalGame set, the
		/// first pass runs the tactical level before any geoscape.
		/// </summary>
		private IEnumerator<NextUpdate> GeoscapeGameCrt(LevelSceneBinding levelSceneBinding, bool runTacticalGame)
		{
			while (true)
			{
				Debug.Log("====== Run Geoscape ======");

				if (runTacticalGame)
				{
					// Cleared first so that the mission runs only once, before the geoscape is
					// shown.
					runTacticalGame = false;

					yield return Timing.Call(TacticalGameCrt(levelSceneBinding));

					// GetLevelResult casts directly, so this null check only tells a null result
					// apart from a tactical one.
					if (GetLevelResult<TacticalGameResult>() != null)
					{
						levelSceneBinding =
							_saveManager.LoadCurrentGeoscape(GetLevelResult<TacticalGameResult>());
						continue;
					}
					else
					{
						throw new InvalidOperationException($"Unknown tactical level result: {_levelResult}");
					}
				}

				yield return Timing.Call(RunGameLevel(levelSceneBinding));

				var levelResult = GetLevelResult<ILevelParams>();
				Debug.Log($"Run Geoscape Result: {levelResult}");

				if (levelResult is PlayTacticalGameLevelResult run)
				{
					var bindingToLoad = run.LevelSceneBinding;

					yield return Timing.Call(TacticalGameCrt(bindingToLoad));

					if (GetLevelResult<TacticalGameResult>() != null)
					{
						levelSceneBinding =
							_saveManager.LoadCurrentGeoscape(GetLevelResult<TacticalGameResult>());
						continue;
					}
					else
					{
						throw new InvalidOperationException($"Unknown tactical level result: {_levelResult}");
					}
				}
				else if (levelResult is GeoscapeGameResult geoscapeLevelResult)
				{
					var gameOutcome = geoscapeLevelResult.Outcome;
					// First throws if no mapping matches the outcome, so every outcome the
					// geoscape can report needs a mapping in Def.
					var levelToLoad = Def.GeoscapeGameOutcomeToLevelMappings
						.First(mapping => mapping.Outcome == gameOutcome).Level;
					var binding = levelToLoad.Binding.CloneAndAddLevelParams(geoscapeLevelResult);
					yield return Timing.Call(RunGameLevel(binding));
					yield break;
				}
				else if (levelResult is RestartGameResult restartResult)
				{
					// The binding's params are replaced in place, so the next pass reloads the
					// same scene with the restart params.
					var geoscapeLevelParams = (GeoscapeGameParams) restartResult.RestartGameParams;
					levelSceneBinding.LevelParams = geoscapeLevelParams;
				}
			}
		}
		
		/// <summary>
		/// A plain cast: it throws if the stored result is of a different type, and it returns null
		/// when no result was given.
		/// </summary>
		private T GetLevelResult<T>()
			where T : ILevelParams
		{
			return (T) _levelResult;
		}

		/// <summary>
		/// Loads the scene and waits for FinishLevel. Quit, load and return-to-menu results are
		/// handled here by stopping or restarting the game coroutine. Any other result, or null,
		/// just returns so the caller can decide what runs next.
		/// </summary>
		private IEnumerator<NextUpdate> RunGameLevel(LevelSceneBinding levelSceneBinding)
		{
			// An exception raised while a level runs restarts the menu with ErrorLoadingLevel
			// instead of ending the game.
			Timing.CurrentUpdateable.CatchException = (updateable, exception) =>
			{
				StartGameCrt(MenuCrt(null, MenuEnterReason.ErrorLoadingLevel));
				Debug.LogException(exception);

				return UpdateableExceptionAction.CatchException;
			};

			_input.ClearInputSets();

			yield return Timing.Call(LoadAndSetCurrentCrt(levelSceneBinding, true, false));

			yield return _finishLevelMonitor.WaitFor();

			var levelResult = GetLevelResult<ILevelParams>();

			if (levelResult is QuitGameResult quitGameResult)
			{
				if (quitGameResult.QuitGame)
				{
					// Stopping with no recorded exception and without the suspend flag makes the
					// OnStop handler call QuitGame.
					_gameCrt.Stop();
				}
				else
				{
					// Returning to the menu replaces the running game coroutine through
					// StartGameCrt, which ends the whole level chain that led here.
					StartGameCrt(MenuCrt(null, quitGameResult.MenuEnterReason));
					_saveManager.OnReturnToMainMenu();
				}

				yield break;
			}

			if (levelResult is LoadSaveGameResult loadSaveGameResult)
			{
				var metaData = new ByRef<SavegameMetaData>(null);
				yield return Timing.Call(SaveManager.GetSaveGame(loadSaveGameResult, metaData));
				var initialBinding = metaData.Value.GetLevelSceneBindingToLoad();
				StartGameCrt(MenuCrt(initialBinding));
				yield break;
			}

			if (levelResult is SavegameMetaData savegameMetaData)
			{
				var initialBinding = savegameMetaData.GetLevelSceneBindingToLoad();
				StartGameCrt(MenuCrt(initialBinding));
				yield break;
			}

			if (levelResult is LoadLevelGameResult loadLevelGameResult)
			{
				var initialBinding = loadLevelGameResult.LevelSceneBinding.Clone();
				StartGameCrt(MenuCrt(initialBinding));
				yield break;
			}
		}

		/// <summary>
		/// Prefers tactical time and then geoscape time; with neither level active it returns
		/// default(DateTime).
		/// </summary>
		private DateTime GetCurrentGameTime()
		{
			var tacLevel = GameUtl.CurrentLevel()?.GetComponent<TacticalLevelController>();

			if (tacLevel != null)
			{
				return tacLevel.TacticalGameParams.GlobalTime.dateTime;
			}

			var geoLevel = GameUtl.CurrentLevel()?.GetComponent<GeoLevelController>();

			if (geoLevel != null)
			{
				return geoLevel.Timing.Now.DateTime;
			}
			else
			{
				return new DateTime();
			}
		}

		/// <summary>
		/// Runs once before the first real coroutine: it hides everything behind an instant
		/// curtain, runs the user-change setup with no user (which creates the save manager),
		/// reports game start to Amplitude when enabled, and only then runs nextCrt.
		/// </summary>
		private IEnumerator<NextUpdate> FirstRunCrt(IEnumerator<NextUpdate> nextCrt)
		{
			_curtain.DropCurtainInstant();
			_curtain.SetLoadingScreenVisible(false);
			yield return Timing.Current.Call(UserChangedCallback(null, null));
			var amplitude = AmplitudeWebClient.Instance;
			if (amplitude.Enabled)
			{
				amplitude.OnGameStarted();
			}
			_curtain.SetLoadingScreenVisible(true);
			yield return Timing.Current.Call(nextCrt);
		}

		/// <summary>
		/// The suspend flag is set around Stop so the replaced coroutine's OnStop handler does not
		/// quit the game; this only works if that handler runs inside Stop.
		/// </summary>
		private void StartGameCrt(IEnumerator<NextUpdate> gameCrt)
		{
			if (_firstRun && gameCrt != null)
			{
				gameCrt = FirstRunCrt(gameCrt);
				_firstRun = false;
			}

			if (_gameCrt != null)
			{
				_suspendQuitOnGameCrtStop = true;
				_gameCrt.Stop();
				_suspendQuitOnGameCrtStop = false;
			}

			_gameCrt = Timing.Start(gameCrt);

			Exception raisedException = null;
			// Records the exception but still lets it propagate, so that OnStop can tell a failure
			// apart from a normal end.
			_gameCrt.CatchException = (upd, ex) =>
			{
				raisedException = ex;
				return UpdateableExceptionAction.PropagateException;
			};
			// A normal end of the game coroutine quits the application; an end caused by an
			// exception, or a stop done to replace it, does not.
			_gameCrt.OnStop += (upd) =>
			{
				_gameCrt = null;
				if (_suspendQuitOnGameCrtStop)
					return;

				if (raisedException == null)
					QuitGame();
			};
		}

		
		/// <summary>
		/// Stack of fast-physics request times, newest on top; each request keeps the fast rate for
		/// _fastPhysicsLength after it was pushed.
		/// </summary>
		private readonly float _fastPhysicsLength = (float)TimeUnit.FromSeconds(2f);
		private readonly TimeUnit[] _fastPhysicsStack = new TimeUnit[200];
		private const float FastPhysicsRate = 0.0166666675f;
		private const float SlowPhysicsRate = 0.0166666675f;
		private const int MaxStackSize = 200;

		private int _fastPhysicsStackIndex;
		
		/// <summary>
		/// On each fixed step, pops requests older than the window and uses the fast rate while the
		/// top request is still fresh, otherwise the slow rate. For example, a push at 10s keeps
		/// the fast rate until 12s and is popped at the first check after that. Pushes are in time
		/// order, so once the newest entry has expired, every older one has expired too.
		/// </summary>
		IEnumerator<NextUpdate> AdaptivePhysicsRateCrt()
		{
			while (true)
			{
				while (_fastPhysicsStackIndex >= 0)
				{
					if (Timing.FixedNow < _fastPhysicsStack[_fastPhysicsStackIndex] + (TimeUnit)_fastPhysicsLength)
					{
						Time.fixedDeltaTime = FastPhysicsRate;
						break;
					}

					_fastPhysicsStackIndex--;
				}

				// slow by default
				if (_fastPhysicsStackIndex < 0)
				{
					Time.fixedDeltaTime = SlowPhysicsRate;
				}

				// Transforms are synced right after the fixed step so that the new rate takes
				// effect at once.
				yield return NextUpdate.NextFixed;

				// apply physics immediately after the time was adjusted, othervise it will be synchronized in later phase
				Physics.SyncTransforms();
			}
		}

		/// <summary>
		/// Pushes the current fixed time; when the stack is full (index 199 of 200 slots) the
		/// request is dropped.
		/// </summary>
		public void PushFasterPhysics() {
			if (_fastPhysicsStackIndex >= MaxStackSize - 1)
				return;
			_fastPhysicsStack[++_fastPhysicsStackIndex] = Timing.FixedNow;
		}
	}
}
