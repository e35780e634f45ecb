/*
 * Integer ordering keys for components loaded with a level. Most of them are negative.
 */
namespace Base.Levels
{
    public enum LevelStateLoadingComponentsOrder
    {
        CameraManagerBeforePlay = -2000,
        MapPlot = -1500,
        MapPlotFinalize = -1470,
        LightingManager = -1450,
        LoadSavegameObjects = -1400,
        NavMeshMap = -800,
        DestructablesManager = -700,
        TacticalLevelController = -600,
        GameView = -500,

        /// <summary>
        /// Evaluates to 2000, which mirrors CameraManagerBeforePlay at -2000. OtherNonEsentialStuff
        /// evaluates to 3000.
        /// </summary>
        CameraManagerAfterPlay = -2000 + 2000 * 2,

        OtherNonEsentialStuff = 1000 * 3
    }
}
