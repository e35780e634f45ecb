/*
 * Holds the plot instance and generation data for a map build; neither is serialized, and Init
 * creates generation data only when it is missing.
 */
using System;

namespace PhoenixPoint.Common.Levels.MapGeneration
{
    [Serializable]
    public class MapGenerationData
    {
        [NonSerialized]
        public MapPlotInstanceData PlotInstance;

        [NonSerialized]
        public MapPlotGenerationData PlotGenerationData;

        public void Init()
        {
            if (PlotGenerationData == null)
            {
                PlotGenerationData = new MapPlotGenerationData();
            }
        }
    }
}
