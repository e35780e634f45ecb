/*
 * Ties one diplomacy row to the relation between the faction in Relation and the viewer's faction.
 * Init registers a caller-supplied change callback, and Uninit removes it. Init must run before
 * Uninit. Uninit clears both references, so calling it again does nothing.
 */
using Base.Serialization;
using static PhoenixPoint.Common.Core.PartyDiplomacy;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers
{
    public class MainDiplomacyRelationDisplayRowElement : MonoBehaviour
    {
        public Relation DiplomacyRelation { get; private set; }
        public GeoFactionDef Relation;
        public GameObject PositiveRow;
        public GameObject NegativeRow;

        private Relation.DiplomacyChangedHandler _diplomacyChangedHandler;

        public void Init(GeoscapeViewContext context, Relation.DiplomacyChangedHandler diplomacyChangedCallback)
        {
            // The delegate is kept so that Uninit can remove exactly the one that was added. If no
            // relation is found, nothing is subscribed.
            _diplomacyChangedHandler = diplomacyChangedCallback;
            DiplomacyRelation = context.Level.GetFaction(Relation).Diplomacy.GetRelation(context.ViewerFaction);
            if (DiplomacyRelation != null)
            {
                DiplomacyRelation.OnDiplomacyChanged += _diplomacyChangedHandler;
            }
        }

        public void Uninit()
        {
            if (_diplomacyChangedHandler != null && DiplomacyRelation != null)
            {
                DiplomacyRelation.OnDiplomacyChanged -= _diplomacyChangedHandler;
            }
            _diplomacyChangedHandler = null;
            DiplomacyRelation = null;
        }
    }
}
