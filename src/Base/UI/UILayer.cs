/*
 * Runtime UI layer built from a UILayerDef. Init creates one UIModule per distinct module in its
 * states, and SetLoaded loads or unloads the scenes those modules live in. InitAfterLoad is handed
 * to the scene loader as a callback; it binds each module to its scene object and switches
 * everything off. SetActiveState then pushes a state ID to each module's behavior. A normal state
 * replaces the whole set of shown modules, while a modal state only raises its own.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;

namespace Base.UI
{
    public sealed class UILayer : Defineable
    {
        private SceneLoader _sceneLoader;
        public readonly List<UIModule> UIModules = new List<UIModule>();

        public BaseDef BaseDef { get; set; }
        public UILayerDef UILayerDef => this.Def<UILayerDef>();
        public bool Loaded { get; private set; }
        public UIStateData ActiveState { get; private set; }

        public void Init(BaseDef def, DefRepository repo)
        {
            BaseDef = def;

            // safety check for null entries 
            foreach (var state in UILayerDef.UIStates)
            {
                foreach (var module in state.ActiveModules)
                {
                    // Validation runs before any module is created, so a def with an empty slot
                    // fails without leaving partial modules behind.
                    if (module == null) throw new System.InvalidOperationException($"UI layer '{UILayerDef.name}' has missing modules in state '{state.Name}'");
                }
            }

            foreach (var module in UILayerDef.UIModules)
            {
                var uiComponent = repo.Instantiate<UIModule>(module);
                uiComponent.SetLayer(this);
                UIModules.Add(uiComponent);
            }
            Loaded = false;
            _sceneLoader = repo.GetComponent<Game>().SceneLoader;
        }

        /// <summary>
        /// Distinct loads a scene only once, even when several modules live in it.
        /// </summary>
        public IEnumerable<string> GetModuleSceneNames() => UIModules.Select(m => m.UIModuleDef.SceneName).Distinct();

        private void Load()
        {
            string[] baseScenes = GetModuleSceneNames().ToArray();
            _sceneLoader.LoadScenes(InitAfterLoad, baseScenes);
            // Loaded turns true as soon as loading is requested, not when the callback runs.
            Loaded = true;
        }

        /// <summary>
        /// Binds every module, then forces all modules to OffStateID through a null state, so a
        /// freshly loaded layer starts with nothing shown.
        /// </summary>
        public void InitAfterLoad()
        {
            foreach (var module in UIModules)
            {
                module.InitAfterLoad();
            }

            // after we've established references to all the modules, the layer activates initial state
            SetActiveState(null, true);
        }

        private void Unload()
        {
            // Modules drop their behaviors before their scenes are unloaded.
            foreach (var module in UIModules)
            {
                module.Unload();
            }

            string[] baseScenes = GetModuleSceneNames().ToArray();
            _sceneLoader.UnloadScenes(baseScenes);

            ActiveState = null;
            Loaded = false;
        }

        // this does not set the state at all, only loads and unloads layers; default starting state comes from defs
        public void SetLoaded(bool load)
        {
            // Repeated calls with the same flag do nothing.
            if (load && !Loaded)
                Load();

            if (!load && Loaded)
                Unload();
        }

        private bool IsModuleActiveInState(UIStateData state, UIModuleDef module) => state.ActiveModules.Contains(module);

        public void SetActiveState(string stateName)
        {
            // First throws when no state has that name, and this switch is not forced.
            SetActiveState(UILayerDef.UIStates.First(sd => sd.Name == stateName), false);
        }

        public void SetActiveState(UIStateData state, bool force)
        {
            ActiveState = state;
            var stateModules = new List<UIModule>();

            // if we're not modal, disable everything not included in the new state
            if (state == null || !state.IsModal)
            {
                // Example: with modules A, B and C and a non-modal state listing A and B, C is
                // turned off here and A and B receive the state ID below.
                stateModules = UIModules.Where(m => state == null || !state.ActiveModules.Contains(m.UIModuleDef)).ToList();
                foreach (var disabled in stateModules)
                {
                    disabled.Behavior.SetStateID(UILayerDef.OffStateID, UILayerDef.OffStateID, force);
                }
            }

            // Cursor controller settings change only when the state asks for it.
            if (state?.SetControllerSettings ?? false)
                GameUtl.GetFreeCursorController().ControllerSettings = state?.ControllerSettings;

            // then activate the things dependent on the state activation
            var stateId = state?.StateID ?? UILayerDef.OffStateID;
            if (state == null || !state.IsModal)
            {
                // if we're not modal, base state refreshes all the other active modules
                var modules = UIModules.Except(stateModules);
                foreach (var module in modules)
                {
                    module.Behavior.SetStateID(stateId, UILayerDef.OffStateID, force);
                }
            }
            else
            {
                // if modal, base state causes only its own activation
                foreach (var module in UIModules.Where(m => state.ActiveModules.Contains(m.UIModuleDef)).ToList())
                {
                    // Modal states leave modules outside them in whatever state they already had.
                    module.Behavior.SetStateID(stateId, UILayerDef.OffStateID, force);
                }
            }
        }
    }
}
