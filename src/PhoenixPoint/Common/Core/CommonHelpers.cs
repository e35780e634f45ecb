/*
 * Static helpers for reading the shared game tags, checking gender and testing a time-of-day
 * range.
 */
using System;
using Base.Core;
using PhoenixPoint.Common.Entities.GameTagsSharedData;
using PhoenixPoint.Common.Entities.GameTagsTypes;

namespace PhoenixPoint.Common.Core
{
  public static class CommonHelpers
  {
    public static SharedGameTagsDataDef GetSharedGameTags()
    {
      return GameUtl.GameComponent<SharedData>().SharedGameTags;
    }

    public static bool IsMale(GenderTagDef tag)
    {
      var sharedGameTags = GetSharedGameTags();
      var gendersTags = sharedGameTags.Genders;
      // A null tag counts as male.
      return tag == null || gendersTags.IsMale(tag);
    }

    public static bool Between(this DateTime time, DateTime startTime, DateTime endTime)
    {
      TimeSpan start = startTime.TimeOfDay;
      TimeSpan end = endTime.TimeOfDay;
      TimeSpan now = time.TimeOfDay;

      // Only the time of day is compared, and both ends are inclusive. When start is later than
      // end the range wraps past midnight, so 22:00 to 02:00 contains 23:00 and 01:00 but not
      // 12:00.
      if (start <= end)
        return now >= start && now <= end;
      else
        return now >= start || now <= end;
    }
  }
}
