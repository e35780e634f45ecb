/*
 * Marks a class with a flag attribute; the static helper reports, by reflection, whether a given
 * type carries it.
 */
using System;

namespace PhoenixPoint.Common.Entities.Addons
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public class AddonMergeGameTagsWithManagerAttribute : Attribute
	{
		public static bool ShouldAddonMergeTagsWithAddonManager(Type type)
		{
			return Attribute.IsDefined(type, typeof(AddonMergeGameTagsWithManagerAttribute));
		}
	}
}
