/*
 * Drives the main menu level. Awake creates a Timing for this object and parents it to the game's
 * TimeComponent timing when one exists. On entering Playing, it binds its fields and runs LevelCrt
 * on the parent timing. LevelCrt installs the menu input set and handler, then a frame later
 * either plays the intro cutscene or resets the home view. On leaving Playing, it sets a loading
 * tip, reapplies the input set, removes the handler and stops that coroutine.
 */
using System.Collections.Generic;
using Base;
using Base.Core;
using Base.Input;
using Base.Levels;
using Base.Utils;
using PhoenixPoint.Home.View;
using PhoenixPoint.Common.Game;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PhoenixPoint.Common.UI;

namespace PhoenixPoint.Common.Levels
{
    public class MenuLevelController : MonoBehaviour, ILevelStateListener
    {
        public InputSetDef InputSet;

        [HideInInspector]
        [Bind(BindByType = true)]
        public HomeScreenView View;

        [HideInInspector]
        public LoadingTipsController LoadingTips;

        private IUpdateable _levelUpdateable;

        public Timing Timing { get; private set; }

        public Timing GameTiming
        {
            get
            {
                // Returns the parent timing assigned in Awake, not this object's own Timing, so
                // coroutines started through it run on the game's clock.
                return this.Timing.ParentTime;
            }
        }

        public int LevelListenerPriority
        {
            get
            {
                return -100;
            }
        }

        private void Awake()
        {
            Timing = new Timing(base.gameObject);
            TimeComponent timeComponent = GameUtl.Game().GetComponent<TimeComponent>();
            if (timeComponent != null)
            {
                Timing.ParentTime = timeComponent.Timing;
            }
        }

        public void OnLevelStateChanged(Level level, Level.State prevState, Level.State newState)
        {
            if (newState == Level.State.Playing)
            {
                level.WaitFor(OnLevelEnteredPlay(level), 3000);
                OnLevelEnteredPlay(level);
                return;
            }
            if (prevState == Level.State.Playing)
            {
                // The LoadingTipsController is looked up here, at exit time, on this same
                // GameObject.
                LoadingTips = GetComponent<LoadingTipsController>();
                LoadingTips.SetTip();
                OnLevelExitedPlay();
            }
        }

        private IEnumerator<NextUpdate> OnLevelEnteredPlay(Level level)
        {
            Binder.BindFields(this);
            // Stored so OnLevelExitedPlay can stop it; entering play must therefore come before
            // exiting it.
            _levelUpdateable = GameTiming.Start(LevelCrt(level));
            yield break;
        }

        private IEnumerator<NextUpdate> LevelCrt(Level level)
        {
            InputController inputController = GameUtl.GameComponent<PhoenixGame>().GetComponent<InputController>();
            inputController.SetInputSets(new InputSetDef[]
            {
                this.InputSet
            });
            // The same handler is removed again in OnLevelExitedPlay.
            inputController.EventHandlers.AddUnique(new InputController.HandlerMethod(InputEventHandler), 0);
            // Waits one frame after the input setup before touching the view.
            yield return NextUpdate.NextFrame;
            // The cutscene plays only when an intro def exists and the options say the intro has
            // not been played; both other cases reset the view.
            if (this.View.IntroCinematicDef == null)
            {
                this.View.ResetViewState();
            }
            else if (!GameUtl.GameComponent<OptionsComponent>().PlayedGameIntro)
            {
                this.View.ToCutsceneState(this.View.IntroCinematicDef, null);
            }
            else
            {
                this.View.ResetViewState();
            }
        }

        private void OnLevelExitedPlay()
        {
            // Input is only changed while the game object exists, but the coroutine is stopped in
            // either case.
            if (GameUtl.Game() != null)
            {
                InputController inputController = GameUtl.GameComponent<InputController>();
                inputController.SetInputSets(new InputSetDef[]
                {
                    this.InputSet
                });
                // A new delegate to the same instance method compares equal to the one added, so
                // this removes that handler.
                inputController.EventHandlers.Remove(new InputController.HandlerMethod(InputEventHandler));
            }
            _levelUpdateable.Stop(null);
        }

        private bool InputEventHandler(InputEvent ie)
        {
            // Only pressed Menu Down, Menu Up and Menu Select events return true; any other name
            // or event type returns false.
            if (ie.Type == InputEventType.Pressed)
            {
                if (ie.Name == "Menu Down")
                {
                    return true;
                }
                if (ie.Name == "Menu Up")
                {
                    return true;
                }
                if (ie.Name == "Menu Select")
                {
                    return true;
                }
            }
            return false;
        }

        private void ClickSelectedButton()
        {
            EventSystem.current.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke();
        }
    }
}
