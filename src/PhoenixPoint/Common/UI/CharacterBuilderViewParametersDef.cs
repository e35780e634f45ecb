/*
 * Asset-menu definition holding position, object scale and platform scale vectors, each defaulting
 * to negative infinity.
 */
using Base.Defs;
using UnityEngine;

namespace PhoenixPoint.Common.UI
{
    [CreateAssetMenu(fileName = "CharacterBuilderViewParametersDef",
        menuName = "Defs/Entities/CharacterBuilderViewParametersDef")]
    public class CharacterBuilderViewParametersDef : BaseDef
    {
        public Vector3 ObjectWorldPosition = Vector3.negativeInfinity;
        public Vector3 ObjectScale = Vector3.negativeInfinity;
        /// <summary>
        /// Platform scale has no counterpart in CharacterBuilderViewParameters.
        /// </summary>
        public Vector3 PlatformScale = Vector3.negativeInfinity;
    }
}
