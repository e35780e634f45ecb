/*
 * Base listener that applies graphics settings to level decorations through two abstract hooks.
 * When the level reaches Loaded, the level waits on a coroutine that loads shader quality settings
 * and calls OnGameLoaded with the current preset. At the same point OnSettingsChanged is
 * subscribed to graphics setting changes. It is unsubscribed again when loading starts and on
 * destroy.
 */
using System.Collections.Generic;
using Base.Core;
using Base.Levels;
using Base.ShaderControls;
using PhoenixPoint.Common.Core;
using UnityEngine;

namespace PhoenixPoint.Common.Levels.ShadersAndOptimization
{
    public abstract class CommonDecorationsActivator : MonoBehaviour, ILevelStateListener
    {
        private OptionsManager _optionsManager;

        public int LevelListenerPriority
        {
            get
            {
                return 0;
            }
        }

        public void OnLevelStateChanged(Level level, Level.State prevState, Level.State newState)
        {
            // The options manager is fetched lazily; only in the Uninitialized state does a
            // missing manager cause an early return.
            if (_optionsManager == null)
            {
                _optionsManager = GameUtl.GameComponent<OptionsManager>();
                if (newState == Level.State.Uninitialized && (_optionsManager == null))
                {
                    return;
                }
            }

            if (newState == Level.State.Loaded)
            {
                level.WaitFor(OnLevelLoaded(), 0);

                // Removing before adding means repeated Loaded transitions never subscribe the
                // handler more than once; removing a handler that is not subscribed does nothing.
                _optionsManager.OnGraphicsSettingsChangedEvent -= OnSettingsChanged;
                _optionsManager.OnGraphicsSettingsChangedEvent += OnSettingsChanged;
            }
            else if(newState == Level.State.Loading)
            {
                _optionsManager.OnGraphicsSettingsChangedEvent -= OnSettingsChanged;
            }
        }

        private void OnDestroy()
        {
            if (_optionsManager == null)
            {
                // Fetched here as well in case no state change ran first; without an options
                // manager there is nothing to unsubscribe from.
                _optionsManager = GameUtl.GameComponent<OptionsManager>();
                if (_optionsManager == null)
                {
                    return;
                }
            }

            _optionsManager.OnGraphicsSettingsChangedEvent -= OnSettingsChanged;
        }

        private IEnumerator<NextUpdate> OnLevelLoaded()
        {
            ShaderQualityController.LoadSettings();
            OnGameLoaded(_optionsManager.CurrentGraphicsPreset);
            yield break;
        }

        protected abstract void OnGameLoaded(OptionsManager.GraphicsQualityPreset newSettings);

        protected abstract void OnSettingsChanged(OptionsManager.GraphicsQualityPreset oldSettings, OptionsManager.GraphicsQualityPreset newSettings);
    }
}
