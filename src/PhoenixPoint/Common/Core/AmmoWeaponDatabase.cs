/*
 * Builds a static lookup from each ammunition def to the item defs that list it in
 * CompatibleAmmunition. It scans every TacticalItemDef in the DefRepository the first time any
 * instance is enabled, and later enables reuse that result.
 */
using System.Collections.Generic;
using Base.Core;
using Base.Defs;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Common.Core
{
  public class AmmoWeaponDatabase : MonoBehaviour
  {
    public static Dictionary<TacticalItemDef, List<TacticalItemDef>> AmmoToWeaponDictionary;
    
    private void OnEnable()
    {
      if (AmmoToWeaponDictionary != null)
        return;
      AmmoToWeaponDictionary = new Dictionary<TacticalItemDef, List<TacticalItemDef>>();
      foreach (TacticalItemDef tacticalItemDef in GameUtl.GameComponent<DefRepository>().GetAllDefs<TacticalItemDef>())
      {
        foreach (TacticalItemDef def in tacticalItemDef.CompatibleAmmunition)
        {
          if(!AmmoToWeaponDictionary.ContainsKey(def))
            AmmoToWeaponDictionary[def] = new List<TacticalItemDef>();
          // An item that lists the same ammo twice is added twice to that ammo's list.
          AmmoToWeaponDictionary[def].Add(tacticalItemDef);
        }
      }
    }
  }
}
