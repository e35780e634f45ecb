/*
 * Entitlements with no store behind them: every def visible on the home screen is listed, and any
 * released def counts as entitled.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Utils.GameConsole;
using Epic.OnlineServices.Ecom;
using Epic.OnlineServices.Platform;
using UnityEngine;

namespace Base.Platforms.Generic {
  public class PlatformEntitlementGeneric : PlatformEntitlement {
    public override IList<EntitlementDef> GetAvailableEntitlements()
    {
      return GameUtl.GameComponent<DefRepository>().GetAllDefs<EntitlementDef>().Where(ent => ent.VisibleOnHomeScreen).ToList();
    }

    /// <summary>
    /// Ownership is never checked, so the Released flag alone decides.
    /// </summary>
    public override bool IsUserEntitledFor(EntitlementDef entitlement) {
      if (!entitlement.Released)
        return false;
      return true;
    }

    public override void OpenEntitlementInfo(EntitlementDef entitlement) {
      Application.OpenURL(entitlement.EpicGamesStoreInfoUrl);
    }
  }
}
