/*
 * Holds alien faction tuning as a Unity asset: default units, race tag, SDI growth, timing for new
 * bases and mist generators, haven attack weights, evolution rate and Phoenix base attack
 * settings. Three getters scale the base SDI rates declared near the end by the current
 * difficulty's matching modifier.
 */
using System.Collections.Generic;
using Base.Core;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using UnityEngine;
using Base.Utils;

namespace PhoenixPoint.Geoscape.Levels.Factions
{    
    [CreateAssetMenu(fileName = "GeoAlienFactionDef", menuName = "Defs/Levels/GeoFactions/AlienFaction")]
    [SerializeType(InheritCustomCreateFrom = typeof(GeoFactionDef))]
    public class GeoAlienFactionDef : GeoFactionDef
    {
        [Header("Alien Faction Data")]
        public List<TacUnitClassDef> DefaultUnits;
        public RaceTagDef RaceTagDef;
        public int EvolutionPointsGainOnMissionLoss;

        [Header("SDI Data")]
        public int StartingSDI;
        /// <summary>
        /// Returns floor(SDIPerDay * (1 + SDIPerDayValue)); with SDIPerDay 1 and a modifier of 0.5
        /// this gives floor(1.5) = 1, so a small base rate can lose a fractional bonus entirely.
        /// </summary>
        public int GetSDIPerDay_PerDifficulty(GeoLevelController level = null)
        {
            // When no level is passed, the controller is taken from the current level; if that
            // level has none, the difficulty lookup on the next line fails.
            if (level == null)
                level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();

            return Mathf.FloorToInt(this.SDIPerDay * (1f + level.CurrentDifficultyLevel.SDIPerDayValue));
        }

        public int GetSDIPerDestroyedHaven_PerDifficulty(GeoLevelController level = null)
        {
            if (level == null)
                level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();

            // Same scaling with the haven modifier: the default 5 with a modifier of 0.3 gives
            // floor(6.5) = 6.
            return Mathf.FloorToInt(this.SDIPerDestroyedHaven * (1f + level.CurrentDifficultyLevel.SDIPerDestroyedHavenValue));
        }

        public int GetSDIPerDestroyedPhoenixBase_PerDifficulty(GeoLevelController level = null)
        {
            if (level == null)
                level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();

            // With a negative modifier of -1 or lower, the result drops to zero or below.
            return Mathf.FloorToInt(this.SDIPerDestroyedPhoenixBase * (1f + level.CurrentDifficultyLevel.SDIPerDestroyedPhoenixBaseValue));
        }

        [Tooltip("How much to wait before rolling for new base")]
        public RangeData NewBaseIntervalHours = new RangeData(10f, 30f );
        [Tooltip("Minimal weight threshold that will qualify haven for attack")]
        public int HavenAttackMinWeight = 2;
        [Tooltip("Weight modifier for haven covered in mist")]
        public int HavenInMistWeight = 3;
        [Tooltip("Weight modifier for haven NOT covered in mist")]
        public int HavenNotInMistWeight = 1;
        public RangeData NewMistGeneratorIntervalHours = new RangeData(20f, 40f);

        [Header("Evolution Data")]
        public int EvolutionPerDay = 1;


        [Header("Phoenix base attack:")]
        [Tooltip("Counter for each phoenix base filled by alien bases to generate phoenix base mission")]
        public int PhoenixBaseAttackMissionCounter = 200;
        /// <summary>
        /// For an average distance of 1500 km, 1500 / 100 gives an attack time of 15 hours.
        /// </summary>
        [Tooltip("Average distance between phoenix base and alien bases / PhoenixBaseAttackerMovementKm = time to attack in hours")]
        public float PhoenixBaseAttackerMovementKm = 100;
        public int PhoenixBaseAttackerStartingDeployment = 1000;
        public float PhoenixBaseAttackerDeploymentPerDay = 2f;
        [Tooltip("After an attack is launch, scale down/up counter for other phoenix base targets.")]
        public float PhoenixBaseAttackOtherTargetsScale = 0.5f;

        public int MaxSDI = 500;
        public int SDIPerDay = 1;
        public int SDIPerDestroyedHaven = 5;
        public int SDIPerDestroyedPhoenixBase = 5;

        public EarthUnits PalaceRangePerSDI = new EarthUnits(15);


    }

   

}
