/*
 * Bundles the map, view, input controller, event manager, level controller and camera director
 * that every tactical view state reads through its stack's shared context.
 */
using Base.Input;
using Base.Cameras;
using Base.Eventus;
using PhoenixPoint.Tactical.Levels;

namespace PhoenixPoint.Tactical.View
{
    public class TacticalViewContext
    {
        public TacticalMap Map;

        public TacticalView View;

        public InputController Input;

        public EventusManager Eventus;

        public TacticalLevelController LevelController;

        public CameraDirector CameraDirector;
    }
}
