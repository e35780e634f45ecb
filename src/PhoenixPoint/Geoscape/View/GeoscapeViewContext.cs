/*
 * Bundles shared geoscape references for view states: the level, map, view, input, events, camera,
 * lighting and sound. AssetsLoader and ViewerFaction are read through Level on every access, so
 * Level must be set before they are used.
 */
using Base.Assets;
using Base.Cameras;
using Base.Eventus;
using Base.Input;
using Base.Lighting;
using PhoenixPoint.Geoscape.Events;
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.View
{
    public class GeoscapeViewContext
    {
        public AssetsReferencesLoader AssetsLoader
        {
            get
            {
                return this.Level.AssetsLoader;
            }
        }

        public GeoFaction ViewerFaction
        {
            get
            {
                return this.Level.ViewerFaction;
            }
        }

        public GeoLevelController Level;

        public GeoMap Map;

        public GeoscapeView View;

        public InputController Input;

        public EventusManager Eventus;

        public CameraDirector CameraDirector;

        public LightingManager LightingManager;

        public GeoscapeSound Sound;

        public GeoscapeEventSystem GeoscapeEventSystem;

        public bool LevelStarted;
    }
}
