/*
 * Level result class that carries a single geoscape outcome value.
 */
using Base.Levels;

namespace PhoenixPoint.Common.Levels.Params
{
    public class GeoscapeGameResult : ILevelParams
    {
        public GeoscapeGameOutcome Outcome;
    }
}
