/*
 * Extends the saved actor state with AI data, ability traits, destroyed subaddons, equipment,
 * mounted equipment and body part item lists, extra abilities, level progression and base
 * attributes. UnshareMembers extends the base list copying to these lists. GenerateUnitResultData
 * turns this data into a TacActorUnitResult holding the unit id, the progression, health and will
 * point results, the item lists and the converted statuses. That result's constructor creates all
 * its lists and both stat results, so the copying needs no null checks on the result side.
 */
using System.Collections.Generic;
using Base.Defs;
using Base.Entities.Statuses;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Levels.ActorDeployment;
using PhoenixPoint.Tactical.Entities.Abilities;
using System.Linq;


namespace PhoenixPoint.Tactical.Entities
{
    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    public class TacActorInstanceData : TacActorBaseInstanceData, IUnitResultHolder
    {
        public AIActorData AIActorData;

        public List<string> AbilityTraits;

        public List<CharacterBodyState.BodyItemData> DestroyedSubaddons;

        public List<ItemData> EquipmentItems;

        public List<ItemData> MountedEquipmentItems;

        public List<ItemData> BodypartItems;

        public List<TacticalAbilityDef> AdditionalAbilities;

        public LevelProgression LevelProgression;

        public int BaseStrength;

        public int BaseWill;

        public int BaseSpeed;

        protected override void UnshareMembers()
        {
            // Runs the base copy first, so inherited lists such as Stats and InventoryItems also
            // get new lists.
            base.UnshareMembers();
            if (this.AbilityTraits != null)
            {
                this.AbilityTraits = new List<string>(this.AbilityTraits);
            }
            if (this.DestroyedSubaddons != null)
            {
                this.DestroyedSubaddons = new List<CharacterBodyState.BodyItemData>(this.DestroyedSubaddons);
            }
            if (this.EquipmentItems != null)
            {
                this.EquipmentItems = new List<ItemData>(this.EquipmentItems);
            }
            if (this.MountedEquipmentItems != null)
            {
                this.MountedEquipmentItems = new List<ItemData>(this.MountedEquipmentItems);
            }
            if (this.BodypartItems != null)
            {
                this.BodypartItems = new List<ItemData>(this.BodypartItems);
            }
            if (this.AdditionalAbilities != null)
            {
                this.AdditionalAbilities = new List<TacticalAbilityDef>(this.AdditionalAbilities);
            }
        }

        public IUnitResultData GenerateUnitResultData()
        {
            TacActorUnitResult tacActorUnitResult = new TacActorUnitResult
            {
                GeoUnitId = this.GeoUnitId,
                LevelProgression = this.LevelProgression?.Clone()
            };
            // Only a Health entry of type StatusStat feeds the result; without one, Health stays
            // the StatResult named Health that the constructor made.
            StatusStat statusStat = this.GetStatusStat(StatModificationTarget.Health);
            if (statusStat != null)
            {
                tacActorUnitResult.Health = statusStat.GenerateStatResult();
            }
            StatusStat willPointsStat = base.GetStatusStat(StatModificationTarget.WillPoints);
            if (willPointsStat != null)
            {
                tacActorUnitResult.WillPoints = willPointsStat.GenerateStatResult();
            }
            // AddRange copies element references into the result's own lists, so the lists are
            // separate but the ItemData objects are shared with this data.
            if (this.MountedEquipmentItems != null)
            {
                tacActorUnitResult.MountedEquipmentItems.AddRange(this.MountedEquipmentItems);
            }
            if (this.BodypartItems != null)
            {
                tacActorUnitResult.BodypartItems.AddRange(this.BodypartItems);
            }
            if (this.EquipmentItems != null)
            {
                tacActorUnitResult.EquipmentItems.AddRange(this.EquipmentItems);
            }
            if (this.InventoryItems != null)
            {
                tacActorUnitResult.InventoryItems.AddRange(this.InventoryItems);
            }
            if (this.Statuses != null)
            {
                // Each status is converted with GenerateStatusResult, keeping list order.
                tacActorUnitResult.Statuses.AddRange(from s in this.Statuses
                                                     select s.GenerateStatusResult());
            }
            // The as casts give null when Source is not a BaseDef or the actor def is not a
            // TacticalActorDef.
            tacActorUnitResult.Source = (this.Source as BaseDef);
            tacActorUnitResult.TacticalActorBaseDef = (this.TacticalActorBaseDef as TacticalActorDef);

            return tacActorUnitResult;
        }
    }



    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    public class TacActorUnitResult : IUnitResultData
    {
        public GeoTacUnitId GeoUnitId;
        public LevelProgression LevelProgression;
        public BaseDef Source;
        public TacticalActorDef TacticalActorBaseDef;
        public StatResult Health;
        public StatResult WillPoints;
        public List<ItemData> MountedEquipmentItems;
        public List<ItemData> BodypartItems;
        public List<ItemData> EquipmentItems;
        public List<ItemData> InventoryItems;
        public List<StatusResult> Statuses;

        public bool IsAlive
        {
            get
            {
                // Depends on GenerateUnitResultData having found a StatusStat Health; otherwise
                // Health is the constructor's unfilled StatResult.
                return Health.Value > 0f;
            }
        }

        public bool HasStatus<TStatus>() where TStatus : StatusDef
        {
            // Matches on the status def's type, so defs derived from TStatus count too.
            return this.Statuses.Any((StatusResult s) => s.Def is TStatus);
        }

        /// <summary>
        /// Names the two stat results and creates every list, so callers can add to them right
        /// away.
        /// </summary>
        public TacActorUnitResult()
        {
            this.Health = new StatResult
            {
                Name = StatModificationTarget.Health.ToString()
            };
            this.WillPoints = new StatResult
            {
                Name = StatModificationTarget.WillPoints.ToString()
            };
            this.MountedEquipmentItems = new List<ItemData>();
            this.BodypartItems = new List<ItemData>();
            this.EquipmentItems = new List<ItemData>();
            this.InventoryItems = new List<ItemData>();
            this.Statuses = new List<StatusResult>();
        }
    }
}
