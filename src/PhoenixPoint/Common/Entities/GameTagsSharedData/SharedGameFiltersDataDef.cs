/*
 * Groups the shared event filters that classify items as standalone, disabled or generic into one
 * def that other code can reference.
 */
using Base.Defs;
using Base.Eventus;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.GameTagsSharedData
{
    /// <summary>
    /// Each field takes any BaseEventFilterDef subclass, such as HasTagsEventFilterDef.
    /// </summary>
    [DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "SharedGameFiltersDataDef", menuName = "Defs/Tags/Shared Filters Data", order = -95)]
    public class SharedGameFiltersDataDef : BaseDef
    {
        [Tooltip("Filters only standalone items (can exist in inventory on their own).")]
        public BaseEventFilterDef StandaloneItemFilter;

        [Tooltip("Filters disabled items.")]
        public BaseEventFilterDef DisabledItemFilter;

        [Tooltip("Filters generic items (not class specific).")]
        public BaseEventFilterDef GenericItemFilter;
    }
}
