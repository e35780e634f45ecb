/*
 * Base for behaviour attached to a tactical item. Init stores the def and SetOwnerItem records the
 * owning item. The empty virtual hooks for the actor entering or leaving play and for enable or
 * disable let subclasses react to those moments.
 */
using Base.Defs;
using Base.Serialization.General;

namespace PhoenixPoint.Tactical.Entities.Equipments
{
  public abstract class TacticalItemAspectBase : Defineable
  {
    public void Init(BaseDef def, DefRepository repo) => this.BaseDef = def;

    public BaseDef BaseDef { get; set; }

    public TacticalItem OwnerItem { get; private set; }

    public virtual void SetOwnerItem(TacticalItem item) => this.OwnerItem = item;

    public virtual void OnActorEnterPlay()
    {
    }

    public virtual void OnActorExitPlay()
    {
    }

    public virtual void OnSetToEnable()
    {
    }

    public virtual void OnSetToDisabled()
    {
    }

    /// <summary>
    /// The text comes from the owner item, so an aspect prints the same as the item it belongs to.
    /// </summary>
    public override string ToString() => this.OwnerItem.ToString();
  }
}
