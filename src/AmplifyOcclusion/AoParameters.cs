using UnityEngine;

namespace AmplifyOcclusion
{
    /// <summary>
    /// Sizes of a render target with and without its border; the oneOver fields are reciprocals of
    /// the padded size, e.g. width 640 gives 0.0015625.
    /// </summary>
    public struct TargetDesc
    {
        // Full, unpadded/unborder'ed RT width
        public int fullWidth;
        // Full, unpadded/unborder'ed RT height
        public int fullHeight;

        // RT width plus horizontal padding/border
        public int width;
        // RT height plus vertical padding/border
        public int height;

        // 1.0f / (float)width
        public float oneOverWidth;
        // 1.0f / (float)height
        public float oneOverHeight;
    }

    public enum SampleCountLevel
    {
        Low,
        Medium,
        High,
        VeryHigh
    }
}
