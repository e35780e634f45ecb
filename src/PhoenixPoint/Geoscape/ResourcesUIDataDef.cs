/*
 * Asset definition holding the list of per-resource view elements shown in the UI.
 */
using Base.Defs;
using UnityEngine;

namespace PhoenixPoint.Geoscape
{
    [CreateAssetMenu(fileName = "ResourcesUIDataDef ", menuName = "Defs/UI/ResourcesUIDataDef ")]
    public class ResourcesUIDataDef : BaseDef
    {
        public ResourceViewElementDef[] Resources;
    }
}
