/*
 * Applies a body part item's stats, abilities and health and armor ownership to its actor.
 * Entering and leaving play assign and clear the item as owner of its health and armor stats.
 * Enabling adds the def's non-zero base stats and its extra StatModifications unless the part is a
 * CombinationHolder, and disabling removes the same set. Disabling a Critical part while the actor
 * is alive sets the actor's health to its minimum and returns early, leaving stats and abilities
 * in place. Abilities are granted and removed here only for items that are not Equipment;
 * Equipment does this itself when added to or removed from its inventory component.
 */
using Base.Entities.Statuses;
using Base.Utils.Maths;
using Base.Defs;
using PhoenixPoint.Common.Entities;
using System;

namespace PhoenixPoint.Tactical.Entities.Equipments
{
    public class BodyPartAspect : TacticalItemAspectBase
    {
        public BodyPartAspectDef BodyPartAspectDef
        {
            get
            {
                return this.Def<BodyPartAspectDef>();
            }
        }

        public BodyPartType BodyPartType
        {
            get
            {
                return this.BodyPartAspectDef.Type;
            }
        }

        public float Endurance
        {
            get
            {
                return this.BodyPartAspectDef.Endurance;
            }
        }

        public float Speed
        {
            get
            {
                return this.BodyPartAspectDef.Speed;
            }
        }

        public float WillPower
        {
            get
            {
                return this.BodyPartAspectDef.WillPower;
            }
        }

        public float BleedValue
        {
            get
            {
                return this.BodyPartAspectDef.BleedValue;
            }
        }

        public float Perception
        {
            get
            {
                return this.BodyPartAspectDef.Perception;
            }
        }

        public float Stealth
        {
            get
            {
                return this.BodyPartAspectDef.Stealth;
            }
        }

        public float Accuracy
        {
            get
            {
                return this.BodyPartAspectDef.Accuracy;
            }
        }

        /// <summary>
        /// True only for ArmourPiece parts, which alone also change the actor's carry weight.
        /// </summary>
        private bool _armourPiece
        {
            get
            {
                return this.BodyPartAspectDef.Type == BodyPartType.ArmourPiece;
            }
        }

        /// <summary>
        /// Makes the item the owner of its own health and armor stats for as long as it is in play;
        /// OnActorExitPlay clears both back to null.
        /// </summary>
        public override void OnActorEnterPlay()
        {
            base.OnActorEnterPlay();
            this.OwnerItem.GetHealth().Owner = this.OwnerItem;
            this.OwnerItem.GetArmor().Owner = this.OwnerItem;

            if (this.OwnerItem as Equipment == null)
            {
                this.OwnerItem.AddAbilitiesToActor();
            }
        }

        public override void OnActorExitPlay()
        {
            base.OnActorExitPlay();
            this.OwnerItem.GetHealth().Owner = null;
            this.OwnerItem.GetArmor().Owner = null;
            if (this.OwnerItem as Equipment == null)
            {
                this.OwnerItem.RemoveAbilitiesFromActor();
            }
        }

        public override void OnSetToEnable()
        {
            base.OnSetToEnable();
            // CombinationHolder parts add no stats; the same check on disable keeps adding and
            // removing in step.
            if (this.BodyPartAspectDef.Type != BodyPartType.CombinationHolder)
            {
                this.ApplyBasicStats();
                foreach (ItemStatModification itemStatModification in this.BodyPartAspectDef.StatModifications)
                {
                    // The def is passed as the argument here and again on disable, so each removal
                    // is built the same way as what was added.
                    this.OwnerItem.TacticalActor.Status.AddStatModification(itemStatModification.GetStatModification(this.BodyPartAspectDef));
                }
            }

            if (this.OwnerItem as Equipment == null)
            {
                this.OwnerItem.AddAbilitiesToActor();
            }
        }

        public override void OnSetToDisabled()
        {
            base.OnSetToDisabled();
            // A Critical part losing function while the actor lives sets actor health to its
            // minimum; the early return skips stat and ability removal.
            if (this.BodyPartAspectDef.Type == BodyPartType.Critical && this.OwnerItem.TacticalActorBase != null && this.OwnerItem.TacticalActorBase.IsAlive)
            {
                this.OwnerItem.TacticalActorBase.Health.SetToMin();
                return;
            }
            if (this.BodyPartAspectDef.Type != BodyPartType.CombinationHolder)
            {
                this.UnapplyBasicStats();
                foreach (ItemStatModification itemStatModification in this.BodyPartAspectDef.StatModifications)
                {
                    this.OwnerItem.TacticalActor.Status.RemoveStatModification(itemStatModification.GetStatModification(this.BodyPartAspectDef));
                }
            }
            // Abilities are removed from every non-Equipment item, matching what enabling adds.
            if (this.OwnerItem as Equipment == null)
            {
                this.OwnerItem.RemoveAbilitiesFromActor();
            }
        }

        /// <summary>
        /// Adds the carry weight modification for armour pieces, then each non-zero base stat from
        /// the def; UnapplyBasicStats undoes exactly this sequence.
        /// </summary>
        public void ApplyBasicStats()
        {
            if (this._armourPiece)
            {
                this.OwnerItem.TacticalActor.CharacterStats.CarryWeight.AddStatModification(this.OwnerItem.WeightCarryWeightModification);
            }
            foreach (StatModification mod in this.BodyPartAspectDef.GetNonZeroBaseModifications())
            {
                this.OwnerItem.TacticalActor.Status.AddStatModification(mod);
            }
        }

        /// <summary>
        /// Mirror of ApplyBasicStats, removing the same carry weight modification and the same
        /// filtered base stats from the actor.
        /// </summary>
        public void UnapplyBasicStats()
        {
            // Armour pieces also undo their carry weight change.
            if (this._armourPiece)
            {
                this.OwnerItem.TacticalActor.CharacterStats.CarryWeight.RemoveStatModification(this.OwnerItem.WeightCarryWeightModification);
            }
            foreach (StatModification mod in this.BodyPartAspectDef.GetNonZeroBaseModifications())
            {
                this.OwnerItem.TacticalActor.Status.RemoveStatModification(mod);
            }
        }
    }
}
