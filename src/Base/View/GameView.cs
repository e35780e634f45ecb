/*
 * Ties a level's view to its Level's state changes. On Loading it waits on a coroutine that
 * instantiates each configured UI layer and loads its module scenes; on Unloading it unloads those
 * scenes and forgets the layers. Entering Playing enables the Animator and picks the main and
 * input-type layers, while leaving Playing disables it, clears the input sets and runs
 * CleanupView. Cameras, cursor positions and input come from this object or from GameUtl.Game.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using Base.Core;
using System;
using Base.Cameras;
using Base.Defs;
using Base.Input;
using Base.Levels;
using Base.UI;

namespace Base.View
{
	// For the user managed level state machine to work there has to be
	// a little initialization order fiddling around:
	// 	- ViewState: StateMachineBehavior, so attach in the state 
	//	  machines and works like all the rest of them;
	//	- GameView: has a -95 execution order. This is extremely early on
	//	  but gives time for all the standard stuff to Awake before it.
	[DefaultExecutionOrder(-95)]
	[RequireComponent(typeof(Level))]
	public class GameView : MonoBehaviour, ILevelStateListener
	{
		public Animator StateMachine;
		/// <summary>
		/// Each def becomes one UILayer in LoadLayersCrt; MainUILayerDef and InputTypeUILayerDef
		/// must be among them or InitView throws.
		/// </summary>
		public UILayerDef[] LoadedLayers;
		public string InitialCamera;
		public InputState[] InputStates;
		public UILayerDef MainUILayerDef;
		public UILayerDef InputTypeUILayerDef;

		public UILayer MainUILayer { get; private set; }
		public UILayer InputTypeUILayer { get; private set; }

		/// <summary>
		/// Set by InitView and not reset by CleanupView.
		/// </summary>
		public bool ViewInitialized;

		public Vector2 CursorScreenPos
		{
			get { return CameraManager.CursorScreenPos; }
		}

		public Vector3 CursorWorldPos
		{
			get { return CameraManager.CursorWorldPos; }
		}

		public Camera Camera
		{
			get { return CameraManager.Camera; }
		}

		public CameraDirector CameraDirector { get; private set; }
		/// <summary>
		/// Prefers the director's manager and falls back to the CameraManager on the game object
		/// when there is no director.
		/// </summary>
		public CameraManager CameraManager
		{
			get
			{
				if (CameraDirector != null)
					return CameraDirector.Manager;
				return GameUtl.Game().GetComponent<CameraManager>();
			}
		}

		private InputController _input;
		private bool _active;
		protected readonly IList<UILayer> Layers = new List<UILayer>();

		protected virtual void Awake()
		{
			var framework = GameUtl.Game();
			_input = framework.GetComponent<InputController>();

			// A CameraDirector on this object takes precedence over the one on the game object.
			if (GetComponent<CameraDirector>() == null)
				CameraDirector = framework.GetComponent<CameraDirector>();
			else
				CameraDirector = GetComponent<CameraDirector>();
		}

		/// <summary>
		/// First throws if no loaded module uses def; Distinct drops a module listed by more than
		/// one layer.
		/// </summary>
		public UIModule GetModule(UIModuleDef def)
		{
			return Layers.SelectMany(layer => layer.UIModules)
			             .Distinct()
			             .First(module => module.UIModuleDef == def);
		}

		/// <summary>
		/// Throws if no InputState has this name; with duplicate names, the first match wins.
		/// </summary>
		public void SetInputState(string stateName)
		{
			_input.SetInputSets(InputStates.First(state => state.Name == stateName).InputSets);
		}

		protected virtual void InitView()
		{
			// Layers is filled during Loading, so this needs that coroutine to have finished.
			MainUILayer      = Layers.First(l => l.UILayerDef == MainUILayerDef);
			InputTypeUILayer = Layers.First(l => l.UILayerDef == InputTypeUILayerDef);

			ViewInitialized = true;
		}

		protected virtual void CleanupView()
		{
		}

		public virtual void SwitchToSystemUIState()
		{
		}

		#region Level state logic and user-logic hooks
		public int LevelListenerPriority
		{
			get { return 100; }
		}

		public void OnLevelStateChanged(Level level, Level.State prevState, Level.State newState)
		{
			// Loading waits at priority -500 and unloading at 0; how these priorities order the
			// waits is decided by Level.WaitFor.
			if (newState == Level.State.Loading)
				level.WaitFor(LoadLayersCrt(), priority: -500);
			else if (newState == Level.State.Unloading)
				level.WaitFor(UnloadLayersCrt(), priority: 0);

			// Runs on every change, but SetCurrent ignores calls that leave the active flag
			// unchanged.
			SetCurrent(newState == Level.State.Playing);

			// Game has finished so the core UI comps have been loaded, and we can now ask for additional ones
			if (newState == Level.State.Playing)
				InitView();
			else
				if (prevState == Level.State.Playing) CleanupView();
		}
		#endregion

		private void SetCurrent(bool become)
		{
			// Two non-Playing states in a row therefore clear the input sets only once.
			if (become == _active)
				return;

			if (StateMachine != null)
				StateMachine.enabled = become;

			// Leaving Playing clears all input sets, so no state's bindings stay active.
			if (!become)
				_input.SetInputSets(Array.Empty<InputSetDef>());

			_active = become;
		}

		private IEnumerator<NextUpdate> LoadLayersCrt()
		{
			var defs = GameUtl.Game().GetComponent<DefRepository>();
			var loadingManager = GameUtl.Game().GetComponent<Game>();
			var sceneLoader = loadingManager.SceneLoader;

			foreach (UILayerDef layerDef in LoadedLayers)
			{
				UILayer layer = defs.Instantiate<UILayer>(layerDef);
				Layers.Add(layer);

				var mods = layer.GetModuleSceneNames().ToArray();
				// Each layer's module scenes are loaded and awaited before InitAfterLoad, and
				// layers load one after another in array order.
				yield return loadingManager.Timing.Call(sceneLoader.LoadScenesCrt(false, mods));

				layer.InitAfterLoad();
			}

			// Validation starts only after every layer has loaded.
			foreach (UILayer layer in Layers)
				foreach (UIModule mod in layer.UIModules)
					mod.Behavior.ValidateObject();
		}

		private IEnumerator<NextUpdate> UnloadLayersCrt()
		{
			var loadingManager = GameUtl.Game().GetComponent<Game>();
			var sceneLoader = loadingManager.SceneLoader;

			foreach (UILayer layer in Layers)
			{
				var mods = layer.GetModuleSceneNames().ToArray();
				yield return loadingManager.Timing.Call(sceneLoader.UnloadScenesCrt(mods));
			}

			// Cleared after all unloads, so the next Loading starts from an empty list instead of
			// adding duplicates.
			Layers.Clear();
		}

        public void OnValidate()
        {
            // Logs one error per input state that contains a null set, naming that state.
            var badSets = InputStates.Where(state => state.InputSets.Any(set => set == null));
            foreach(var badSet in badSets)
                Debug.LogError($"{name} has input state {badSet.Name} that has one or more null sets.", this);
		}
	}
}
