/*
 * Passes when one faction's diplomacy state towards another reaches at least the def's threshold.
 * The pair comes from the def's WithFaction and the owning faction. Normally the named faction's
 * relation to the owner is read, but when WithFaction is Phoenix, the owner's relation to Phoenix
 * is read instead. CheckState derives the current state from the relation's max value. The "from"
 * faction's state-change event drives progress, and both sides are resolved lazily and cached.
 */
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using UnityEngine;
using Base.Core;
using Base.Serialization.General;


namespace PhoenixPoint.Geoscape.Entities.Research.Requirement
{
    public class FactionDiplomacyRequirement : ResearchRequirement
    {
        private FactionDiplomacyRequirementDef _factionDiplomacyRequirementDef => (FactionDiplomacyRequirementDef)RequirementDef;
        private GeoFaction _fromFaction;
        private GeoFaction _toFaction;

        public override bool IsAStateRequirement => true;

        public FactionDiplomacyRequirement(ResearchRequirementDef def) : base(def)
        {
        }

        public override bool CheckState(GeoFaction faction)
        {
            GeoFaction fromFaction = GetFromFactionForRelation();
            GeoFaction toFaction = GetToFactionForRelation();

            // A "from" faction without diplomacy data can never pass, whatever the threshold.
            if (fromFaction.Diplomacy == null)
                return false;

            // A missing relation counts as max value 0 before GetDiplomacyState maps it to a
            // state. The >= then compares the underlying enum values.
            if (fromFaction.Diplomacy.GetDiplomacyState(fromFaction.Diplomacy.GetRelation(toFaction)?.MaxValue ?? 0) >= _factionDiplomacyRequirementDef.DiplomacyState)
                return true;

            return base.CheckState(faction);
        }

        protected override void SubscribeEvents(GeoFaction faction)
        {
            this.GetFromFactionForRelation().Diplomacy.OnFactionDiplomacyStateChanged += this.OnMaxDiplomacyStateChanged;
        }

        protected override void UnsubscribeEvents(GeoFaction faction)
        {
            this.GetFromFactionForRelation().Diplomacy.OnFactionDiplomacyStateChanged -= this.OnMaxDiplomacyStateChanged;
        }

        private GeoFaction GetFromFactionForRelation()
        {
            if (this._fromFaction != null)
                return this._fromFaction;

            GeoLevelController levelController = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();

            this._fromFaction = levelController.GetFaction(this._factionDiplomacyRequirementDef.WithFaction);
            // With Phoenix as WithFaction, the owner becomes the "from" side.
            if (this._fromFaction is GeoPhoenixFaction)
                this._fromFaction = this._faction;

            return this._fromFaction;
        }

        private GeoFaction GetToFactionForRelation()
        {
            if (this._toFaction != null)
                return this._toFaction;

            GeoLevelController levelController = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();

            this._toFaction = this._faction;
            // Mirrors the "from" side: Phoenix named makes Phoenix the "to" side, otherwise the
            // owner is.
            if (this._factionDiplomacyRequirementDef.WithFaction is GeoPhoenixFactionDef)
                this._toFaction = levelController.GetFaction(this._factionDiplomacyRequirementDef.WithFaction);

            return this._toFaction;
        }

        /// <summary>
        /// A state change towards the "to" side of the relation reaching the threshold adds one.
        /// </summary>
        private void OnMaxDiplomacyStateChanged(GeoFaction faction, GeoFaction towards, PartyDiplomacyState state, PartyDiplomacyState previousState)
        {
            // Only the new state is tested, so a change between two states already at or above the
            // threshold still adds one.
            if (towards != this.GetToFactionForRelation() || state < this._factionDiplomacyRequirementDef.DiplomacyState)
                return;
            this.UpdateProgress(1);
        }
    }
}
