/*
 * Base def for tag sources. MapPlotDef passes MapPlotGenerationData in.
 */
using System.Collections.Generic;
using Base.Defs;

namespace PhoenixPoint.Common.Levels.MapGeneration
{
	public abstract class TagsProviderDef : BaseDef
	{
		public abstract IEnumerable<string> GetTags(object param);
	}
}
