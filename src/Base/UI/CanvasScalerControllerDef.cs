/*
 * Data asset holding the threshold aspect ratio, 16:9 by default, and the match values used below
 * and above it.
 */
using UnityEngine;
using Base.Defs;

namespace Base.UI
{
    [CreateAssetMenu(fileName="CanvasScalerControllerDef", menuName="Defs/UI/CanvasScalerController")]
    public class CanvasScalerControllerDef : BaseDef
    {
        public float BelowThreshholdMatch;
        public int ThreshholdWidth = 16;

        public int ThreshholdHeight = 9;
        public float AboveThreshholdMatch = 1;
    }
}
