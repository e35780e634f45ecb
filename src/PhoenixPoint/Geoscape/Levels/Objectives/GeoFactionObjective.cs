using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Serialization.General;
using Base.UI;
using PhoenixPoint.Geoscape.Entities;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Levels.Objectives
{
    /// <summary>
    /// Objective for faction. Faction that give you one also have to handle turning it complete.
    /// </summary>
    [SerializeType]
    public abstract class GeoFactionObjective
    {
        [SerializeMember]
        public LocalizedTextBind Title;
        [SerializeMember]
        public LocalizedTextBind Description;
        [SerializeMember]
        public readonly GeoFactionDef GivenByFaction;
        private GeoLevelController _level;

        /// <summary>
        /// The level controller is looked up on first use and then cached. The first access needs a
        /// level to be loaded.
        /// </summary>
        protected GeoLevelController GeoLevel => _level ?? (_level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>());

        /// <summary>
        /// New objective complete conditions should be implemented in inherited class (for example, site reached etc).
        /// </summary>
        /// <returns>True if objective is completed, false if not.</returns>
        public abstract bool IsCompleted();

        /// <summary>
        /// This is called only for player, or for both player and AI if objective is point of interest one.
        /// </summary>
        public abstract void OnAssignedToFaction(GeoFaction faction);

        /// <summary>
        /// This is called only for player, or for both player and AI if objective is point of interest one.
        /// </summary>
        public abstract void OnUnassignedFromFaction(GeoFaction faction);

        /// <summary>
        /// Invoked when a completion check finds the objective completed.
        /// </summary>
        public event Action<GeoFactionObjective> OnObjectiveCompleted;

        /// <summary>
        /// Objective that should trigger OnObjectiveUpdated event can be updated/refreshed in any place in code, depending
        /// on your objective requirements.
        /// </summary>
        public event Action<GeoFactionObjective> OnObjectiveUpdated;

        public GeoFactionObjective(GeoFaction givenByFaction)
        {
            // The def is stored instead of the faction, so the objective serializes without a live
            // faction reference.
            GivenByFaction = givenByFaction.Def;
        }

        /// <summary>
        /// This constructor has no parameters and is used when the objective is deserialized.
        /// </summary>
        protected GeoFactionObjective()
        {
        }
        
        public virtual string GetTitle()
        {
            // A missing Title gives an empty string instead of null.
            return Title?.Localize() ?? string.Empty;
        }

        public virtual string GetDescription()
        {
            return Description?.Localize() ?? string.Empty;
        }

        /// <summary>
        /// Should be implemented for objectives that are related to specific actor (site, vehicle etc), in order
        /// to show objective action buttons.
        /// </summary>
        public virtual IEnumerable<GeoActor> GetRelatedActors()
        {
            return Enumerable.Empty<GeoActor>();
        }

        public Sprite GetIcon()
        {
            // Returns null when there is no giving faction def.
            return GivenByFaction?.GeoFactionViewDef.FactionIcon;
        }

        protected void CheckObjectiveCompletion()
        {
            if (IsCompleted())
            {
                // The event fires every time a check passes, so subscribers can receive it more
                // than once.
                OnObjectiveCompleted?.Invoke(this);
            }
        }

        protected void UpdateObjective()
        {
            // This only notifies listeners to refresh. It does not check completion.
            OnObjectiveUpdated?.Invoke(this);
        }
    }
}
