/*
 * Chooses the art for a geoscape encounter: a leader portrait and a background sprite. GetEventArt
 * first picks a per-faction collection from the owner of the event's site. If the event names a
 * leader, it then switches to whichever collection lists that leader. Finally it draws a
 * background from the chosen collection by the event's flavour, falling back to the PhoenixProject
 * collection when no collection was found.
 */
using System.Linq;

namespace PhoenixPoint.Geoscape.Entities
{
    [global::System.Serializable]
    [global::UnityEngine.CreateAssetMenu(fileName = "SiteEncountersArtCollectionDef", menuName = "Defs/UI/SiteEncountersArtCollectionDef ")]
    public class SiteEncountersArtCollectionDef : global::Base.Defs.BaseDef
    {
        public global::PhoenixPoint.Geoscape.UI.CollectionByEventType Synedrion;
        public global::PhoenixPoint.Geoscape.UI.CollectionByEventType Anu;
        public global::PhoenixPoint.Geoscape.UI.CollectionByEventType NewJericho;
        public global::PhoenixPoint.Geoscape.UI.CollectionByEventType PhoenixProject;
        public global::PhoenixPoint.Geoscape.UI.CollectionByEventType Independent;
        public global::PhoenixPoint.Geoscape.UI.CollectionByEventType Exploration;
        /// <summary>
        /// Cache for Collections, built on first access and kept out of serialization.
        /// </summary>
        [System.NonSerialized]
        private global::PhoenixPoint.Geoscape.UI.CollectionByEventType[] _collections;
        /// <summary>
        /// The collections searched for a leader: five of the six fields, without PhoenixProject,
        /// so a leader key is only ever matched in the other five. The array captures the field
        /// values at first access.
        /// </summary>
        public System.Collections.Generic.IEnumerable<global::PhoenixPoint.Geoscape.UI.CollectionByEventType> Collections
        {
            get
            {
                if (this._collections == null)
                {
                    global::PhoenixPoint.Geoscape.UI.CollectionByEventType[] allCollections = new global::PhoenixPoint.Geoscape.UI.CollectionByEventType[]
                    {
                        Synedrion,
                        Anu,
                        NewJericho,
                        Independent,
                        Exploration
                    };
                    return this._collections = allCollections;
                }
                return this._collections;
            }
        }

        /// <summary>
        /// Returns a new EncounterEventArt on every call. EventLeader stays null when the event has
        /// no leader or when no collection lists that leader.
        /// </summary>
        public EncounterEventArt GetEventArt(global::PhoenixPoint.Geoscape.View.GeoscapeViewContext context, global::PhoenixPoint.Geoscape.Events.GeoscapeEvent geoEvent)
        {
            EncounterEventArt result = new global::PhoenixPoint.Geoscape.Entities.EncounterEventArt();

            var eventcollectionart = this.GetEventCollectionArt(context, geoEvent);
            // Passed by ref because a leader overrides the site-based collection. An unmatched
            // leader sets it to null, which sends the background lookup to PhoenixProject.
            var collectionLeaderEntry = this.GetLeaderEntryAndCollection(geoEvent.Leader, ref eventcollectionart);

            result.EventLeader = collectionLeaderEntry == null ? null : collectionLeaderEntry.LeaderImage;
            result.EventBackground = this.GetEventBackground(eventcollectionart, geoEvent.Flavour);

            return result;
        }

        /// <summary>
        /// Finds the first collection whose LeaderEntries contain the key and returns that entry.
        /// With a null or empty leader, the collection argument is left as it was and null is
        /// returned.
        /// </summary>
        private global::PhoenixPoint.Geoscape.UI.CollectionByEventTypeLeaderEntry GetLeaderEntryAndCollection(string leader, ref global::PhoenixPoint.Geoscape.UI.CollectionByEventType collection)
        {
            if (!string.IsNullOrEmpty(leader))
            {
                global::PhoenixPoint.Geoscape.UI.CollectionByEventTypeLeaderEntry leaderEntry = null;
                collection = this.Collections.FirstOrDefault(f => f.LeaderEntries
                                                                  .Any(l => l.LeaderKey == leader));
                if (collection != null)
                {
                    leaderEntry = collection.LeaderEntries.FirstOrDefault(l => l.LeaderKey == leader);
                }

                return leaderEntry;
            }
            return null;
        }

        /// <summary>
        /// Maps an already lowercased flavour to a type: the four keywords map to their types, null
        /// or empty maps to Generic, and any other text maps to Specific, which GetEventBackground
        /// treats as an asset key.
        /// </summary>
        private global::PhoenixPoint.Geoscape.UI.EncounterFlavorType ResolverFlavorType(string lowerFlavour)
        {
            switch (lowerFlavour)
            {
                case "crisis":
                    return global::PhoenixPoint.Geoscape.UI.EncounterFlavorType.Crisis;
                case "debate":
                    return global::PhoenixPoint.Geoscape.UI.EncounterFlavorType.Debate;
                case "generic":
                    return global::PhoenixPoint.Geoscape.UI.EncounterFlavorType.Generic;
                case "treasure":
                    return global::PhoenixPoint.Geoscape.UI.EncounterFlavorType.Treasure;
                default:
                    if (string.IsNullOrEmpty(lowerFlavour))
                    {
                        return global::PhoenixPoint.Geoscape.UI.EncounterFlavorType.Generic;
                    }
                    break;
            }
            return global::PhoenixPoint.Geoscape.UI.EncounterFlavorType.Specific;
            
        }

        /// <summary>
        /// Picks a collection by comparing the site's owner with five factions of the level. An
        /// event without a site, or a site owned by any other faction, gives null.
        /// </summary>
        private global::PhoenixPoint.Geoscape.UI.CollectionByEventType GetEventCollectionArt(global::PhoenixPoint.Geoscape.View.GeoscapeViewContext context, global::PhoenixPoint.Geoscape.Events.GeoscapeEvent geoEvent)
        {
            global::PhoenixPoint.Geoscape.UI.CollectionByEventType result = null;
            if (result == null && geoEvent.Context.Site != null)
            {
                if (context.Level.SynedrionFaction == geoEvent.Context.Site.Owner)
                {
                    result = Synedrion;
                }
                else if (context.Level.AnuFaction == geoEvent.Context.Site.Owner)
                {
                    result = Anu;
                }
                else if (context.Level.NewJerichoFaction == geoEvent.Context.Site.Owner)
                {
                    result = NewJericho;
                }
                else if (context.Level.NeutralFaction == geoEvent.Context.Site.Owner)
                {
                    result = Independent;
                }
                else if (context.Level.EnvironmentFaction == geoEvent.Context.Site.Owner)
                {
                    result = Exploration;
                }
            }
            return result;
        }

        /// <summary>
        /// A Specific flavour first looks for a key entry of the same name, compared in lowercase,
        /// and returns its sprite. Otherwise the first type entry of the flavour is used, falling
        /// back to the Generic entry when there is none or it is empty, and a sprite is taken from
        /// it by GetRandomElement. Example: flavour "Crisis" lowers to "crisis" and resolves to
        /// Crisis, so the sprite comes from the first Crisis entry.
        /// </summary>
        private UnityEngine.Sprite GetEventBackground(global::PhoenixPoint.Geoscape.UI.CollectionByEventType collection, string flavour)
        {
            string lowerFlavour = flavour.ToLower();

            if (collection == null)
            {
                collection = this.PhoenixProject;
            }

            var flavourType = this.ResolverFlavorType(lowerFlavour);

            if (flavourType == global::PhoenixPoint.Geoscape.UI.EncounterFlavorType.Specific)
            {
                var specAsset = collection.KeyEntries.FirstOrDefault(e => e.AssetKey.ToLower() == lowerFlavour);
                if (specAsset != null)
                {
                    return specAsset.Asset;
                }
            }

            var typeEntries = collection.TypeEntries.Where(t => t.Flavor == flavourType);

            global::PhoenixPoint.Geoscape.UI.CollectionByEventTypeEntry typeEntry = null;
            if (typeEntries != null && typeEntries.Count() > 0)
            {
                typeEntry = typeEntries.First();
            }
            if (typeEntry == null || !typeEntry.Collection.Any())
            {
                // First throws when the collection has no Generic entry, so each collection
                // reached here needs one.
                typeEntry = collection.TypeEntries.First(f => f.Flavor == global::PhoenixPoint.Geoscape.UI.EncounterFlavorType.Generic);
            }


            // Null when even the fallback entry holds no sprites.
            return typeEntry.Collection.Any()
                ? global::Base.UnityUtil.GetRandomElement<UnityEngine.Sprite>(typeEntry.Collection, null)
                : null;
        }
    }
}
