using Base.Entities.Statuses;
using Base.Utils.Maths;
using Base.Defs;
using PhoenixPoint.Common.Entities;
using System;

namespace PhoenixPoint.Tactical.Entities.Equipments
{
    // Token: 0x02000401 RID: 1025
    public class BodyPartAspect : TacticalItemAspectBase
    {
        // Token: 0x17000542 RID: 1346
        // (get) Token: 0x06001746 RID: 5958 RVA: 0x0001C11C File Offset: 0x0001A31C
        public BodyPartAspectDef BodyPartAspectDef
        {
            get
            {
                return this.Def<BodyPartAspectDef>();
            }
        }

        // Token: 0x17000543 RID: 1347
        // (get) Token: 0x06001747 RID: 5959 RVA: 0x00015C25 File Offset: 0x00013E25
        public BodyPartType BodyPartType
        {
            get
            {
                return this.BodyPartAspectDef.Type;
            }
        }

        // Token: 0x17000544 RID: 1348
        // (get) Token: 0x06001748 RID: 5960 RVA: 0x0001C124 File Offset: 0x0001A324
        public float Endurance
        {
            get
            {
                return this.BodyPartAspectDef.Endurance;
            }
        }

        // Token: 0x17000545 RID: 1349
        // (get) Token: 0x06001749 RID: 5961 RVA: 0x0001C131 File Offset: 0x0001A331
        public float Speed
        {
            get
            {
                return this.BodyPartAspectDef.Speed;
            }
        }

        // Token: 0x17000546 RID: 1350
        // (get) Token: 0x0600174A RID: 5962 RVA: 0x0001C13E File Offset: 0x0001A33E
        public float WillPower
        {
            get
            {
                return this.BodyPartAspectDef.WillPower;
            }
        }

        // Token: 0x17000547 RID: 1351
        // (get) Token: 0x0600174B RID: 5963 RVA: 0x0001C14B File Offset: 0x0001A34B
        public float BleedValue
        {
            get
            {
                return this.BodyPartAspectDef.BleedValue;
            }
        }

        // Token: 0x17000548 RID: 1352
        // (get) Token: 0x0600174C RID: 5964 RVA: 0x0001C158 File Offset: 0x0001A358
        public float Perception
        {
            get
            {
                return this.BodyPartAspectDef.Perception;
            }
        }

        // Token: 0x17000549 RID: 1353
        // (get) Token: 0x0600174D RID: 5965 RVA: 0x0001C165 File Offset: 0x0001A365
        public float Stealth
        {
            get
            {
                return this.BodyPartAspectDef.Stealth;
            }
        }

        // Token: 0x1700054A RID: 1354
        // (get) Token: 0x0600174E RID: 5966 RVA: 0x0001C172 File Offset: 0x0001A372
        public float Accuracy
        {
            get
            {
                return this.BodyPartAspectDef.Accuracy;
            }
        }

        // Token: 0x1700054B RID: 1355
        // (get) Token: 0x0600174F RID: 5967 RVA: 0x0008CCEC File Offset: 0x0008AEEC
        private bool _armourPiece
        {
            get
            {
                return this.BodyPartAspectDef.Type == BodyPartType.ArmourPiece;
            }
        }

        // Token: 0x06001750 RID: 5968 RVA: 0x0008CD0C File Offset: 0x0008AF0C
        public override void OnActorEnterPlay()
        {
            base.OnActorEnterPlay();
            // Health and armour stats are owned by the item while its actor is in play and cleared
            // again on exit.
            this.OwnerItem.GetHealth().Owner = this.OwnerItem;
            this.OwnerItem.GetArmor().Owner = this.OwnerItem;

            // Non-Equipment items such as body parts grant abilities while in play; Equipment adds
            // them itself when activated.
            if (this.OwnerItem as Equipment == null)
            {
                this.OwnerItem.AddAbilitiesToActor();
            }
        }

        // Token: 0x06001751 RID: 5969 RVA: 0x0008CD68 File Offset: 0x0008AF68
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

        // Token: 0x06001752 RID: 5970 RVA: 0x0008CDBC File Offset: 0x0008AFBC
        public override void OnSetToEnable()
        {
            base.OnSetToEnable();
            // CombinationHolder parts add no stats; other parts add base stats plus their extra
            // stat modifications on enable.
            if (this.BodyPartAspectDef.Type != BodyPartType.CombinationHolder)
            {
                this.ApplyBasicStats();
                foreach (ItemStatModification itemStatModification in this.BodyPartAspectDef.StatModifications)
                {
                    this.OwnerItem.TacticalActor.Status.AddStatModification(itemStatModification.GetStatModification(this.BodyPartAspectDef));
                }
            }

            if (this.OwnerItem as Equipment == null)
            {
                this.OwnerItem.AddAbilitiesToActor();
            }
        }

        // Token: 0x06001753 RID: 5971 RVA: 0x0008CE58 File Offset: 0x0008B058
        public override void OnSetToDisabled()
        {
            base.OnSetToDisabled();
            // Disabling a Critical part of a living actor sets its health to minimum and returns
            // early, so stats and abilities are not removed in that case.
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

        // Token: 0x06001754 RID: 5972 RVA: 0x0008CF38 File Offset: 0x0008B138
        public void ApplyBasicStats()
        {
            // Armour pieces also change carry weight by the item's weight modification.
            if (this._armourPiece)
            {
                this.OwnerItem.TacticalActor.CharacterStats.CarryWeight.AddStatModification(this.OwnerItem.WeightCarryWeightModification);
            }
            foreach (StatModification mod in this.BodyPartAspectDef.GetNonZeroBaseModifications())
            {
                this.OwnerItem.TacticalActor.Status.AddStatModification(mod);
            }
        }

        // Token: 0x06001755 RID: 5973 RVA: 0x0008CFC0 File Offset: 0x0008B1C0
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
