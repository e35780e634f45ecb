/*
 * Describes one kind of unit a mission may spawn and turns it into ActorDeployData.
 * CreateDeployData can first create a temporary Geoscape unit to get its id. It then builds the
 * deploy data by class type: monster classes from their template and deployment tags, and mutation
 * classes through a random mutation class generated for an alien faction. The entry's own weight,
 * priority and uniqueness are then written over the values the class supplied. Any other class
 * type throws.
 */
using System;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Levels.ActorDeployment;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Common.Levels.Missions;
using UnityEngine;
using Base.Core;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.ActorsInstance;
using System.Linq;
using PhoenixPoint.Common.Entities.GameTagsTypes;

namespace PhoenixPoint.Common.Entities
{
    [Serializable]
    public class TacMissionUnitData
    {
        public TacUnitClassDef UnitClass;
        public bool DeployWithPriority;
        public bool Unique;

        /// <summary>
        /// Copied onto the deploy data, replacing the ChanceWeight taken from the class.
        /// </summary>
        public float ChanceWeight = 1f;

        public string GetName()
        {
            // Returns null when the class has no view element.
            return UnitClass.ClassViewElementDef?.DisplayName1.Localize();
        }

        /// <summary>
        /// Needs a GeoLevelController on the current level; the unit it creates is flagged as
        /// temporary.
        /// </summary>
        private GeoTacUnit GenerateTemporaryTacUnit(GeoFaction faction)
        {
            var levelController = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            GeoTacUnit unit = null;
            if (UnitClass is AlienMonsterClassDef monsterClassDef)
            {
                unit = levelController.CreateMonsterUnit(UnitClass as AlienMonsterClassDef, faction);
            }
            else if (UnitClass is AlienMutationClassDef mutationClassDef)
            {
                unit = levelController.CreateRandomAlienMutationClass(UnitClass as AlienMutationClassDef, faction);
            }
            else
            {
                throw new InvalidOperationException(string.Format("Invalid instantiation type: {0}", UnitClass.GetType()));
            }
            unit.TemporaryUnit = true;
            return unit;
        }

        public ActorDeployData CreateDeployData(GeoFaction faction, bool createTemporaryUnit = true)
        {
            // Without a temporary unit, the deploy data carries GeoTacUnitId.None.
            var id = GeoTacUnitId.None;
            if (createTemporaryUnit)
            {
                id = GenerateTemporaryTacUnit(faction).Id;
            }
            ActorDeployData actorDeployData = null;
            if (UnitClass is AlienMonsterClassDef monsterClassDef)
            {
                actorDeployData = CreateAlienMonsterDeployData(id, UnitClass as AlienMonsterClassDef);
            }
            else if (UnitClass is AlienMutationClassDef mutationClassDef)
            {
                // Mutation classes can only be generated for an alien faction.
                if (!(faction is GeoAlienFaction alienFaction))
                {
                    throw new InvalidOperationException("Only alien faction can create AlienMutationClass units");
                }
                actorDeployData = GeoAlienMutationClass.GenerateRandomFromMutationClass(id, UnitClass as AlienMutationClassDef, alienFaction).CreateDeployData();
            }
            else
            {
                throw new InvalidOperationException(string.Format("Invalid instantiation type: {0}", UnitClass.GetType()));
            }
            // These overrides replace the defaults set while building the data, such as Unique and
            // DeployWithPriority being false for monsters.
            actorDeployData.ChanceWeight = this.ChanceWeight;
            actorDeployData.DeployWithPriority = this.DeployWithPriority;
            actorDeployData.Unique = this.Unique;
            return actorDeployData;
        }

        private static ActorDeployData CreateAlienMonsterDeployData(GeoTacUnitId id, AlienMonsterClassDef classDef)
        {
            var deploymentCost = classDef.GetDeploymentCost();
            var tacActorData = new TacCharacterData();
            tacActorData.ComponentSetTemplate = classDef.TemplateComponentSetDef;
            tacActorData.Id = id;
            // ToList gives the deploy data its own tag list, separate from the def's array.
            return new ActorDeployData(tacActorData)
            {
                ActorTags = classDef.DeploymentTags.ToList(),
                ChanceWeight = classDef.ChanceWeight,
                CanBeInitialDeployment = classDef.CanBeInitialDeployment,
                CanBeReinforcement = classDef.CanBeReinforcement,
                CanFailToSpawn = classDef.CanFailToSpawn,
                Unique = false,
                DeployWithPriority = false,
                DeployCost = deploymentCost,
            };
        }
    }
}
