/*
 * Concrete tactical character def whose InstanceData returns its own Data field and which carries
 * name and identity randomization flags.
 */
using PhoenixPoint.Tactical.Entities.ActorsInstance;
using Base.Defs;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using Base.Serialization.General;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities {
  [Base.Serialization.General.SerializeType(InheritCustomCreateFrom = typeof(TacActorDef))]
  [CreateAssetMenu(fileName = "TacCharacterDef", menuName = "Defs/Entities/ActorInstance/TacCharacterDef")]
  public class TacCharacterDef : TacActorDef {
    public TacCharacterData Data;

    public bool RandomizeName;

    public bool RandomizeIdentity;

    public override TacActorData InstanceData {
      get { return Data; }
    }

    /// <summary>
    /// Runs the base validation first, then checks four lists in Data for null entries. It only
    /// logs and never removes entries. Because Any stops at the first null, each list yields at
    /// most one message however many nulls it holds.
    /// </summary>
    public override void ValidateObject() {
      base.ValidateObject();
      if (Data.Abilites.Any(p => p == null)) {
        Debug.LogError($"{name} has missing abilites!", this);
      }

      if (Data.InventoryItems.Any(item => item == null)) {
        Base.Utils.Dbg.Diag.LogError(name + " has null inventory item", this);
      }

      if (Data.EquipmentItems.Any(item => item == null)) {
        Base.Utils.Dbg.Diag.LogError(name + " has null equipment item", this);
      }

      if (Data.BodypartItems.Any(item => item == null)) {
        Base.Utils.Dbg.Diag.LogError(name + " has null body part item", this);
      }
    }
  }
}
