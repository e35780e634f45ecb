/*
 * Base runtime ability: a plain Defineable, not a component, that keeps its def, the actor it
 * belongs to and the object that granted it. Subclasses override the virtual hooks; the defaults
 * report enabled, not executing and no valid target.
 */
using System.Diagnostics;
using Base.Core;
using Base.Defs;
using Base.UI;
using UnityEngine;

namespace Base.Entities.Abilities;

public class Ability : Defineable
{
    public BaseDef BaseDef { [DebuggerStepThrough] get; set; }

    public AbilityDef AbilityDef => this.Def<AbilityDef>();

    public object Source { get; protected set; }
    public ActorComponent Actor { get; protected set; }

    public virtual bool IsExecuting => false;

    public virtual bool HasValidTargets { get; }

    public virtual void Init(BaseDef def, DefRepository repo)
    {
        BaseDef = def;
    }

    public virtual bool IsEnabled(IAbilityDisabledStatesFilter filter = null)
    {
        return true;
    }

    public virtual void Activate(object parameter = null)
    {
    }

    public virtual bool IsValidTarget(object parameter)
    {
        return false;
    }

    public virtual void SetActor(ActorComponent actor)
    {
        this.Actor = actor;
    }

    public virtual void AbilityAdded() { }
    public virtual void AbilityRemovingStart() { }
    public virtual void AbilityRemoved() { }

    /// <summary>
    /// Returns null when Source is unset or of another type.
    /// </summary>
    public T GetSource<T>() where T : class
    {
        return this.Source as T;
    }

    public virtual void SetSource(object source)
    {
        this.Source = source;
    }

    public override string ToString()
    {

        // Needs Init to have set a def, since the name comes from it.
        return AbilityDef.name;
    }
}
