/*
 * Combines time-scale requests from several sources into one Timing.Scale. The smallest request
 * wins, and the scale captured at SetTiming applies when none remain. SetTiming must be called
 * before any scale is added or removed.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using UnityEngine;

namespace Base.Entities
{
    public class TimingScaleCombiner : MonoBehaviour
    {
        public struct ScaleApplication
        {
            public float Scale;
            public object Source;
        }

        public Timing Timing;
        public float DefaultScale;

        public readonly List<ScaleApplication> ScaleApplications = new List<ScaleApplication>();

        public void SetTiming(Timing timing)
        {
            Timing = timing;
            DefaultScale = timing.Scale;
        }

        public void UpdateTimingScale()
        {
            Timing.Scale = GetCumulativeScale();
        }

        public float GetCumulativeScale()
        {
            if (ScaleApplications.Count == 0) return DefaultScale;

            // E.g. requests of 0.5 and 0.2 give 0.2; removing the 0.2 restores 0.5.
            return ScaleApplications.Min(s => s.Scale);
        }

        public void AddScale(float scale, object source)
        {
            var newApplication = new ScaleApplication()
            {
                Scale = scale,
                Source = source
            };
            ScaleApplications.Add(newApplication);
            UpdateTimingScale();
        }

        public void RemoveScale(float scale, object source)
        {
            var targetApplication = new ScaleApplication()
            {
                Scale = scale,
                Source = source
            };
            // Removes only the first entry equal in both scale and source, so a duplicated pair
            // leaves one copy behind.
            ScaleApplications.Remove(targetApplication);
            UpdateTimingScale();
        }

        public void RemoveScale(object source)
        {
            // Drops every entry from this source, compared by reference.
            ScaleApplications.RemoveAll((s) => s.Source == source);
            UpdateTimingScale();
        }
    }
}
