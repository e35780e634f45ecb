using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities
{
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    [CreateAssetMenu(fileName = "TacticalActorViewDef", menuName = "Defs/Entities/TacticalActorView")]
    public class TacticalActorViewDef : TacticalActorViewBaseDef
    {
        /// <summary>
        /// Portrait source modes
        /// </summary>
        public enum PortraitMode 
        {
            /// <summary>
            /// The portrait is kept as a set of Texture2Ds and surfaces in the character asset definition.
            /// </summary>
            ManualPortrait,

            /// <summary>
            /// The portrait is dynamically generated from several UnityMaterial assets under <see cref="TacticalActorViewDef"/>. 
            /// </summary>
            RenderedPortrait,

            /// <summary>
            /// The portrait is not available. In this case, use the Avatars as portraits.
            /// </summary>
            NoPortrait,

            /// <summary>
            /// The portrait is a fixed image that is never replaced.
            /// </summary>
            Static
        }

        /// <summary>
        /// Name of the transform marking the point above the unit.
        /// </summary>
        public string AboveUnitHotTransformName = "EXT_AboveUnit";
        /// <summary>
        /// Defaults to no portrait, in which case avatars are used.
        /// </summary>
        public PortraitMode PortraitSource = PortraitMode.NoPortrait;
    }
}
