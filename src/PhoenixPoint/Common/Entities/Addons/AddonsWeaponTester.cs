/*
 * On Start, builds an AddonsManager from its def on this object's transform, switches it to
 * ragdoll mode, then instantiates an item from ItemDef and attaches it. Both are exposed through
 * properties.
 */
using Base.Core;
using Base.Defs;
using PhoenixPoint.Common.Entities.Items;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.Addons
{
  public class AddonsWeaponTester : MonoBehaviour, IAddonsManagerProvider
  {
    public AddonsManagerDef AddonsManagerDef;
    public ItemDef ItemDef;
    public DefRepository Repo;

    private void Start()
    {
      // Repo, AddonsManagerDef and ItemDef must be assigned before Start, and both properties stay
      // null until Start has run.
      this.AddonsManager = this.Repo.Instantiate<AddonsManager>((BaseDef) this.AddonsManagerDef);
      this.AddonsManager.SetupRig(this.transform, true);
      this.AddonsManager.SetRagdollMode(CollidersRagdollActivationMode.Ragdoll);
      this.RootItem = this.Repo.Instantiate<Item>((BaseDef) this.ItemDef);
      this.AddonsManager.TryAttachAddon(this.RootItem);
    }

    public AddonsManager AddonsManager { get; private set; }

    public Item RootItem { get; private set; }
  }
}
