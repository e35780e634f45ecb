using Base.Defs;
using Base.Serialization.General;
using Base.UI;
using UnityEngine;

namespace Base.Platforms
{
    /// <summary>
    /// Content a user may own, such as an add-on: how it is shown on the home screen and where the
    /// store knows it.
    /// </summary>
    [CreateAssetMenu(fileName = "EntitlementDef", menuName = "Defs/Platforms/Entitlement")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class EntitlementDef : BaseDef
    {
        public LocalizedTextBind Name;
        public Sprite Image;
        public bool VisibleOnHomeScreen = true;
        public bool VisibleOnlyIfOwned;
        public bool Released = true;
        public string EpicGamesStoreEntitlementId;
        public string EpicGamesStoreInfoUrl;
        /// <summary>
        /// Place among the entitlements listed in the game settings, lowest first.
        /// </summary>
        public int SortOrder;
    }
}
