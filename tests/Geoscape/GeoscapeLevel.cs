/*
 * Builds, outside any scene, the objects that geoscape code looks up: a tagged game object
 * carrying a def repository, shared data with diplomacy settings, options and a PhoenixGame. That
 * PhoenixGame's current level is a separate object holding a GeoLevelController. Defs added to the
 * Defs list later become part of the repository, CreateFaction wires factions into the level, and
 * Dispose destroys both objects.
 */
using System;
using System.Collections.Generic;
using Base.Core;
using Base.Defs;
using Base.Levels;
using Base.Utils;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace Tests.Geoscape
{
    /// <summary>
    /// A game controller holding the def repository, shared data and options, with a current
    /// geoscape level, as the factions find them through GameUtl.
    /// </summary>
    public sealed class GeoscapeLevel : IDisposable
    {
        public readonly GameObject Game;
        public readonly GeoLevelController Level;
        /// <summary>
        /// The same list instance is assigned to the repository's AllDefs in the constructor, so
        /// defs that a test adds after construction are seen by the repository.
        /// </summary>
        public readonly List<BaseDef> Defs = new List<BaseDef>();

        public GeoscapeLevel()
        {
            Game = new GameObject("Game") { tag = global::Base.Core.Game.Tag };
            DefRepository repository = Game.AddComponent<DefRepository>();
            repository.DefRepositoryDef = ScriptableObject.CreateInstance<DefRepositoryDef>();
            repository.DefRepositoryDef.AllDefs = Defs;
            Game.AddComponent<SharedData>().DiplomacySettings = CreateSettings();
            Game.AddComponent<OptionsComponent>();
            PhoenixGame phoenixGame = Game.AddComponent<PhoenixGame>();
            GameObject levelObject = new GameObject("Geoscape");
            // CurrentLevel is set to the Level component before the GeoLevelController joins the
            // same object, so level lookups return one object that carries both.
            phoenixGame.CurrentLevel = levelObject.AddComponent<Level>();
            Level = levelObject.AddComponent<GeoLevelController>();
        }

        public void Dispose()
        {
            // DestroyImmediate takes effect at once instead of at the end of the frame, so nothing
            // from this level outlives Dispose.
            UnityEngine.Object.DestroyImmediate(Level.gameObject);
            UnityEngine.Object.DestroyImmediate(Game);
        }

        private static PartyDiplomacySettingsDef CreateSettings()
        {
            var def = ScriptableObject.CreateInstance<PartyDiplomacySettingsDef>();
            def.MaxDiplomacy = 100;
            // The three ranges cover -100 to 100 without gaps: -50 is still Hostile, -49 to 49 is
            // Neutral, and 50 starts Allied.
            def.DiplomacyStates = new List<PartyDiplomacyStateEntry>
            {
                new PartyDiplomacyStateEntry { State = PartyDiplomacyState.Hostile, Range = new RangeDataInt(-100, -50) },
                new PartyDiplomacyStateEntry { State = PartyDiplomacyState.Neutral, Range = new RangeDataInt(-49, 49) },
                new PartyDiplomacyStateEntry { State = PartyDiplomacyState.Allied, Range = new RangeDataInt(50, 100) },
            };
            return def;
        }

        public GeoFaction CreateFaction(string name)
        {
            var def = ScriptableObject.CreateInstance<GeoFactionDef>();
            def.name = name;
            def.PPFactionDef = ScriptableObject.CreateInstance<PPFactionDef>();
            var faction = new GeoFaction();
            // Init gets null as its second argument; the faction is then tied to this level and
            // added to its faction list, where level-wide lookups find it.
            faction.Init(def, null);
            faction.SetGeoLevel(Level);
            Level.Factions.Add(faction);
            return faction;
        }
    }
}
