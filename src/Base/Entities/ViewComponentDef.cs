/*
 * Empty def type for view components, creatable as an asset.
 */
using Base.Defs;
using UnityEngine;

namespace Base.Entities
{
    [CreateAssetMenu(fileName = "ViewComponentDef", menuName = "Defs/Entities/ViewComponent")]
    public class ViewComponentDef : ObjectDef
    {
    }
}
