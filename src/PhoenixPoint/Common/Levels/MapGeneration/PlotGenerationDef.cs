/*
 * Abstract def whose subclasses fill a MapPlot for a mission and return a bool.
 */
using Base.Defs;
using PhoenixPoint.Common.Levels.Missions;

namespace PhoenixPoint.Common.Levels.MapGeneration
{
	public abstract class PlotGenerationDef : BaseDef
	{
		public abstract bool GeneratePlot(TacMissionData tacMissionData, MapPlot plot);
	}
}
