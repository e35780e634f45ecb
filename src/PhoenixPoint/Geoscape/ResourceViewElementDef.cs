/*
 * Asset definition pairing one resource type with the sprite and localized name shown for it in
 * the UI.
 */
using Base.Defs;
using Base.UI;
using PhoenixPoint.Common.Core;
using UnityEngine;

namespace PhoenixPoint.Geoscape
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "ResourcesUIViewElementDef", menuName = "Defs/UI/ResourcesUIViewElementDef")]
    public class ResourceViewElementDef : BaseDef
    {
        public ResourceType Type;
        public Sprite Visual;
        public LocalizedTextBind DisplayName;
    }
}
