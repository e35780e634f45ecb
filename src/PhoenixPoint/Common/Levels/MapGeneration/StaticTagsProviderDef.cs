/*
 * Tags provider that ignores its argument and returns its configured Tags list.
 */
using System.Collections.Generic;

namespace PhoenixPoint.Common.Levels.MapGeneration
{
	public class StaticTagsProviderDef : TagsProviderDef
	{
		public List<string> Tags;

		public override IEnumerable<string> GetTags(object param)
		{
			return Tags;
		}
	}
}
