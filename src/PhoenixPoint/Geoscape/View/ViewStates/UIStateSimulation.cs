/*
 * Drops the level-switch curtain on entry and lifts it on exit, both as coroutines on the level's
 * game timing. Selecting a point on the globe sends an unmanaged focus hint to the camera
 * director, and input-type changes go to the input-type module.
 */
using Base;
using Base.Cameras;
using Base.Core;
using Base.Input;
using Base.UI;
using Base.Utils;
using Base.Utils.Maths;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Geoscape;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.View;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
  public class UIStateSimulation : GeoscapeViewState
  {
    private UIModuleInputType _inputTypeModule => this._geoscapeModules.InputTypeModule;

    protected override void EnterState()
    {
      this.Context.View.MainUILayer.SetActiveState("Simulation");
      this.Context.View.SetInputState("Simulation");
      this.Context.Level.GameTiming.Start(GameUtl.GameComponent<LevelSwitchCurtainController>().DropCurtainCrt(null), null);
    }

    protected override void OnSelect()
    {
      GeoscapeSelectionInfo geoscapeSelectionInfo = this.Context.View.SelectAtCursor(false);
      // A NaN globe position is taken as no point under the cursor, so the camera is left alone.
      if (Utl.IsNaN(geoscapeSelectionInfo.GlobePos))
        return;
      this.Context.View.CameraDirector.Hint(CameraDirectorHint.GeoscapeFocus, new CameraDirectorParams()
      {
        TargetPosition = geoscapeSelectionInfo.GlobePos,
        Unmanaged = true
      });
    }

    protected override void ExitState() => this.Context.Level.GameTiming.Start(GameUtl.GameComponent<LevelSwitchCurtainController>().LiftCurtainCrt(), null);

    protected override bool OnInputEvent(InputEvent ev)
    {
      if (ev.Type == InputEventType.InputTypeChanged)
        this._inputTypeModule.SetInputType(this.Context.View, ev.InputType);
      // Returns false for every event, input-type changes included, so this state never marks one
      // as handled.
      return false;
    }

    protected override void UpdateState()
    {
    }
  }
}
