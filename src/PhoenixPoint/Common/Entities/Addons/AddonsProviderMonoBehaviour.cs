/*
 * Exposes an AddonsManager through IAddonsManagerProvider; the property stays null until Init is
 * called.
 */
using UnityEngine;

namespace PhoenixPoint.Common.Entities.Addons
{
  public class AddonsProviderMonoBehaviour : MonoBehaviour, IAddonsManagerProvider
  {
    public AddonsManager AddonsManager { get; private set; }

    public void Init(AddonsManager addonsManager)
    {
      AddonsManager = addonsManager;
    }
  }
}
