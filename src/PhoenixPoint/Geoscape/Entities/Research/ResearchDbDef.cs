/*
 * Holds a list of research definitions collected into a single definition asset.
 */
using System.Collections.Generic;
using Base.Defs;

namespace PhoenixPoint.Geoscape.Entities.Research
{
    [DontCreateDefaultDefInstance]
    public class ResearchDbDef : BaseDef
    {
        public List<ResearchDef> Researches;
    }
}
