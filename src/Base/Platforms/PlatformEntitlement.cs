using System.Collections.Generic;

namespace Base.Platforms
{
    /// <summary>
    ///     Handles all platform-specific tasks related to DLC entitlements.
    /// </summary>
    public abstract class PlatformEntitlement
    {
        /// <summary>
        /// Lists the entitlements this platform reports as available.
        /// </summary>
        public abstract IList<EntitlementDef> GetAvailableEntitlements();
        public abstract bool IsUserEntitledFor(EntitlementDef entitlement);
        public abstract void OpenEntitlementInfo(EntitlementDef entitlement);
        public virtual void Init() { }
    }
}
