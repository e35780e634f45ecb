/*
 * Geoscape path request that measures distance along the globe surface through GeoMap.Distance and
 * turns the computed path into straight start-to-end segments, one for each pair of consecutive
 * points.
 */
using Base.Levels;
using UnityEngine;
using System.Collections.Generic;


namespace PhoenixPoint.Geoscape.Levels
{
    public class GeoPathRequest : PathRequest
    {
        public readonly List<PathSegment> PathSegments = new List<PathSegment>();
        public GeoPathRequest(GeoMap geoMap) : base(geoMap) { }
        public override float GetDistance(Vector3 a, Vector3 b)
        {
            return GeoMap.Distance(a, b).Value;
        }

        public override void Clear()
        {
            base.Clear();
            PathSegments.Clear();
        }


        /// <summary>
        /// N path points give N−1 segments, and a path of zero or one point gives none. Segments
        /// are appended, so Clear has to run between calculations or old segments stay in the list.
        /// </summary>
        public override void Calculate()
        {
            for (int i = 1; i < Path.Count; i++)
            {
                var segment = new PathSegment()
                {
                    Start = Path[i - 1].Position,
                    End = Path[i].Position
                };
                PathSegments.Add(segment);
            }
            UpdatePathDistances();
        }
    }
}
