/*
 * Sends the game back to the menu lobby on request and runs a prompt that asks the player to
 * reconnect a controller. RequestGameReset starts the reset coroutine at once when a level is
 * playing. Otherwise it stores the request, and OnLevelStateChanged starts the reset later. The
 * reset stops any reconnect prompt, waits for the platform to set the user's joystick, then
 * finishes the level. Each coroutine handle field keeps its job to one running instance.
 */
using Base;
using Base.Core;
using Base.Levels;
using Base.Platforms;
using Base.UI.MessageBox;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Levels.Params;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Common.Game
{
  public class ResetGameOnUserChanged : MonoBehaviour, ILevelStateListener
  {
    private Platform _platform;
    private Base.Core.Game _game;
    private bool _gameResetRequested;
    private MenuEnterReason _menuEnterReason;
    private IUpdateable _runningReset;
    private IUpdateable _runningJoystickReconnect;
    
    public Platform Platform => _platform ?? (_platform = Base.Core.GameUtl.GameComponent<PlatformComponent>().Platform);
    
    public Base.Core.Game Game => _game ?? (_game = Base.Core.GameUtl.GameComponent<Base.Core.Game>());

    public int LevelListenerPriority => -10000;

    public void OnLevelStateChanged(Level level, Level.State prevState, Level.State newState)
    {
      // A stored reset runs only on platforms that require user management, and only when a level
      // enters Playing.
      if (!Platform.RequireUserManagement() || !_gameResetRequested || newState != Level.State.Playing)
        return;
      ResetGame(_menuEnterReason);
    }

    /// <summary>
    /// True when any level is playing. With no levels it is false, so the request is deferred.
    /// </summary>
    private bool CanResetNow() => Game.Levels.Any(l => l.IsPlaying);

    public void RequestJoystickReconnect()
    {
      // A non-null handle means a prompt is already running, so a repeated request is ignored.
      if (_runningJoystickReconnect != null)
        return;
      Game.Timing.Start(JoystickReconnectCrt());
    }

    private System.Collections.Generic.IEnumerator<NextUpdate> JoystickReconnectCrt()
    {
      MessageBox messageBox = Base.Core.GameUtl.GetMessageBox();
      // Keeps this coroutine's own handle, so duplicate requests are rejected and the OnStop
      // cleanup can be attached to it.
      _runningJoystickReconnect = Base.Core.Timing.CurrentUpdateable;
      PlatformInput.Joystick selectedJoystick = null;
      // Records a joystick that reconnects and equals the current user's joystick. The handler is
      // registered at priority -100.
      Platform.JoystickConnectionChangedHandler joystickConnCallback = (joystick, connected) =>
      {
        if (!connected || !joystick.Equals(Platform.GetCurrentUserJoystick()?.Joystick))
          return;
        selectedJoystick = joystick;
      };
      Platform.AddJoystickConnectionChangedHandler(joystickConnCallback, -100);
      // On stop, unregisters the handler, closes the modal and clears the handle, so a later
      // request can start a new prompt.
      _runningJoystickReconnect.OnStop += (u =>
      {
        Platform.RemoveJoystickConnectionChanged(joystickConnCallback);
        messageBox.CloseModal(default);
        _runningJoystickReconnect = null;
      });
      string str = string.Format(GameUtl.GameComponent<SharedData>().GlobalUIStrings.ReconnectController.Localize(), Platform.Name);
      messageBox.ShowModal(str, MessageBoxIcon.None, MessageBoxButtons.None, res => { });
      // Polls every frame while the user still has a joystick. Without a reconnect from the
      // handler, it falls back to whichever joystick was interacted with.
      while (Platform.GetCurrentUserJoystick() != null)
      {
        if (selectedJoystick == null)
          selectedJoystick = Platform.GetPlatformInput().GetJoystickInteracted();
        if (selectedJoystick != null)
        {
          // When the picked joystick equals the user's current one, that instance is assigned to
          // the user.
          if (selectedJoystick.Equals(Platform.GetCurrentUserJoystick().Joystick))
            Platform.GetCurrentUserJoystick().Joystick = selectedJoystick;
          // Remaps the picked joystick to index 1 if it is elsewhere. Either way, the loop ends
          // once a joystick is picked.
          if (selectedJoystick.JoystickIndex != 1)
          {
            selectedJoystick.RemapToJoystickIndex(1);
            break;
          }
          break;
        }
        yield return NextUpdate.NextFrame;
      }
    }

    private void CancelJoystickReconnect()
    {
      if (_runningJoystickReconnect == null)
        return;
      _runningJoystickReconnect.Stop();
    }

    public void RequestGameReset(MenuEnterReason menuEnterReason)
    {
      // With no level playing, the latest request and its reason are kept until a level enters
      // Playing.
      if (!CanResetNow())
      {
        _gameResetRequested = true;
        _menuEnterReason = menuEnterReason;
      }
      else
        ResetGame(menuEnterReason);
    }

    private void ResetGame(MenuEnterReason menuEnterReason)
    {
      // Allows only one reset coroutine at a time. Calls made while it runs are dropped.
      if (_runningReset != null)
        return;
      _runningReset = Game.Timing.Start(ResetGameCrt(menuEnterReason), NextUpdate.ThisFrame);
    }

    private System.Collections.Generic.IEnumerator<NextUpdate> ResetGameCrt(
      MenuEnterReason menuEnterReason)
    {
      // Stops any reconnect prompt first, and its OnStop closes the modal before the user's
      // joystick is set.
      CancelJoystickReconnect();
      yield return Base.Core.Timing.Current.Call(Platform.SetCurrentUserJoystickCrt());
      ((Component) Game).GetComponent<PhoenixGame>().FinishLevelAndGoToLobby(menuEnterReason);
      // The flag and the handle are cleared only after the lobby call, which lets a later reset
      // start.
      _gameResetRequested = false;
      _runningReset = null;
    }
  }
}
