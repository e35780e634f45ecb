/*
 * Tracks which entitlement defs the Epic account owns, keeping one cached ownership status for
 * each def shown on the home screen. Init gets the Ecom interface and fills the cache with
 * NotOwned entries. UpdateEntitlements resets the cache and, when given an account, queries EOS
 * for all those catalog ids, then fills the cache in the callback. The getters only read the
 * cache, so until a reply arrives every def reads as NotOwned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Platforms.Generic;
using Base.Utils.GameConsole;
using Epic.OnlineServices;
using Epic.OnlineServices.Ecom;
using Epic.OnlineServices.Platform;
using UnityEngine;

namespace Base.Platforms.Epic {
  public class PlatformEntitlementEpic : PlatformEntitlement
  {
    /// <summary>
    /// Keys are the defs visible on the home screen, added by ResetEntitlements; the ownership
    /// callback is the only code that changes a value from NotOwned.
    /// </summary>
    private readonly Dictionary<EntitlementDef, OwnershipStatus> _ownershipStatuses =
      new Dictionary<EntitlementDef, OwnershipStatus>();

    private EcomInterface _ecomInterface;
    
    public void Init(PlatformInterface epicInterface) {
      _ecomInterface = epicInterface.GetEcomInterface();
      if (_ecomInterface == null)
        throw new InvalidOperationException("Cannot get EOS Ecom interface");
      ResetEntitlements();
    }

    public void UpdateEntitlements(EpicAccountId accountId = null) {
      // clear cache
      ResetEntitlements();
      // no user provided, this can happen when player isn't connected to Epic Online Services yet
      if (accountId == null)
        return;
      var entitlements = _ownershipStatuses.Keys.ToList();
      var options = new QueryOwnershipOptions() {
        LocalUserId = accountId,
        CatalogItemIds = entitlements.Select(ent => ent.EpicGamesStoreEntitlementId).ToArray()
      };
      // The reply comes later through this callback, so until it arrives callers see the NotOwned
      // values that were just reset.
      _ecomInterface.QueryOwnership(options, null, data => {
        if (data.ResultCode != Result.Success) {
          Debug.LogError($"Can't retrieve ownership info: {data.ResultCode}");
          return;
        }
        foreach (var entitlement in entitlements) {
          // A def that is missing from the reply is stored as NotOwned, so every def in the list
          // gets a value.
          var ownership = data.ItemOwnership.FirstOrDefault(own => own.Id == entitlement.EpicGamesStoreEntitlementId);
          _ownershipStatuses[entitlement] = ownership?.OwnershipStatus ?? OwnershipStatus.NotOwned;
        }
      });
    }
    
    public override IList<EntitlementDef> GetAvailableEntitlements() {
      // A def is listed when it is visible on the home screen and, if flagged VisibleOnlyIfOwned,
      // once its status is Owned.
      return _ownershipStatuses
        .Where(kv => kv.Key.VisibleOnHomeScreen && (!kv.Key.VisibleOnlyIfOwned || kv.Value == OwnershipStatus.Owned))
        .Select(kv => kv.Key)
        .ToList();
    }

    public override bool IsUserEntitledFor(EntitlementDef entitlement) {
      if (!entitlement.Released)
        return false;
      // A def that is not in the cache is not entitled.
      return _ownershipStatuses.TryGetValue(entitlement, out var status) && status == OwnershipStatus.Owned;
    }

    public override void OpenEntitlementInfo(EntitlementDef entitlement)
    {
      Application.OpenURL(entitlement.EpicGamesStoreInfoUrl);
    }

    private void ResetEntitlements()
    {
      _ownershipStatuses.Clear();
      var allDefs = GameUtl.GameComponent<DefRepository>().GetAllDefs<EntitlementDef>()
        .Where(ent => ent.VisibleOnHomeScreen);
      foreach (var def in allDefs)
        _ownershipStatuses[def] = OwnershipStatus.NotOwned;
    }
  }
}
