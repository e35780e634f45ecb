/*
 * The base runtime status built from a StatusDef. Init stores the def and repository. OnApply
 * binds the status to a StatusComponent, marks it Applied and starts a timer when it is timed, and
 * OnUnapply clears Applied. Applied and Timer are set only in these base versions, so overrides
 * call through to them.
 */
using Base.Core;
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace Base.Entities.Statuses
{
    [SerializeType(InheritCustomCreateFrom = typeof(Defineable))]
    public class Status : Defineable
    {
        public BaseDef BaseDef { get; set; }
        public StatusDef Def => this.Def<StatusDef>();
        public DefRepository Repo { get; private set; }

        public virtual float Duration => Def.Duration;

        public Timer Timer { get; protected set; }
        public StatusComponent StatusComponent { get; protected set; }

        [SerializeMember] 
        public object Source { get; set; }

        [SerializeMember] public bool Applied { get; protected set; }

        public object Target { get; set; }
        public bool Simulate { get; set; }

        /// <summary>
        /// Duration picks the kind: 0 or less is instant, a finite positive value such as 5 is
        /// timed, and the default infinity lasts until it is unapplied.
        /// </summary>
        public bool IsInstant => Duration <= 0;
        public bool IsTimed => !IsInstant && !float.IsPositiveInfinity(Duration);
        /// <summary>
        /// Timer exists only for timed statuses, so this reads correctly only for them.
        /// </summary>
        public bool IsElapsed => Timer.IsElapsed;

        public virtual void Init(BaseDef def, DefRepository repo)
        {
            BaseDef = def;
            Repo = repo;
        }

        public virtual void Done()
        {
            
        }

        public virtual void OnApply(StatusComponent statusComponent)
        {
            StatusComponent = statusComponent;

            if (IsTimed)
            {
                Timer = new Timer(StatusComponent.Timing, (TimeUnit)Def.Duration);
            }

            Applied = true;
        }

        public virtual void OnUnapply()
        {
            Applied = false;
        }

        public virtual void AfterApply()
        {
        }

        public virtual StatusResult GenerateStatusResult()
        {
            return new StatusResult() { Def = Def };
        }
    }
}
