using Base.Defs;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical.Entities.Weapons;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Equipments
{
    // Token: 0x02000404 RID: 1028
    public class BashingAspect : TacticalItemAspectBase, IDamageDealer
    {
        // Token: 0x17000549 RID: 1353
        // (get) Token: 0x06001770 RID: 6000 RVA: 0x0001C2F3 File Offset: 0x0001A4F3
        public BashingAspectDef BashingAspectDef
        {
            get
            {
                return this.Def<BashingAspectDef>();
            }
        }

        // Token: 0x1700054A RID: 1354
        // (get) Token: 0x06001771 RID: 6001 RVA: 0x0001C2FB File Offset: 0x0001A4FB
        public bool IsParent
        {
            get
            {
                // An aspect is Parent, Child or Standalone (neither flag set) according to the
                // def's AspectType.
                return BashingAspectDef.AspectType.Equals(BashingAspectDef.BashingAspectType.Parent);
            }
        }

        // Token: 0x1700054B RID: 1355
        // (get) Token: 0x06001772 RID: 6002 RVA: 0x0001C30F File Offset: 0x0001A50F
        public bool IsChild
        {
            get
            {
                return BashingAspectDef.AspectType.Equals(BashingAspectDef.BashingAspectType.Child);
            }
        }

        // Token: 0x1700054C RID: 1356
        // (get) Token: 0x06001773 RID: 6003 RVA: 0x0001C323 File Offset: 0x0001A523
        // (set) Token: 0x06001774 RID: 6004 RVA: 0x0001C32B File Offset: 0x0001A52B
        public Weapon OwnerWeapon { get; private set; }

        // Token: 0x06001775 RID: 6005 RVA: 0x0008CFD0 File Offset: 0x0008B1D0
        public override void SetOwnerItem(TacticalItem item)
        {
            base.SetOwnerItem(item);
            // OwnerWeapon stays null when the owning item is not a Weapon; the weapon payload path
            // then falls back to the def payload.
            this.OwnerWeapon = (item as Weapon);
        }

        // Token: 0x06001777 RID: 6007 RVA: 0x0008D040 File Offset: 0x0008B240
        private BashingAspect GetParentAspect()
        {
            // Finds the first main addon with a Parent bashing aspect; returns null when there is
            // none.
            foreach (Addon addon in this.OwnerItem.GetAllMainAddons())
            {
                TacticalItem tacticalItem = addon as TacticalItem;
                if (tacticalItem != null)
                {
                    if (tacticalItem.HasBashingAspect)
                    {
                        if (tacticalItem.BashingAspect.IsParent)
                        {
                            return tacticalItem.BashingAspect;
                        }
                    }
                }
                
            }
            return null;
        }

        // Token: 0x06001778 RID: 6008 RVA: 0x0001C39B File Offset: 0x0001A59B
        private IEnumerable<BashingAspect> GetEnabledChildAspects()
        {
            foreach (var tacticalItem in this.OwnerItem.GetAllSubaddons().OfType<TacticalItem>())
            {
                // A child counts only if its tags include this aspect's SubAddonCombinationTag and
                // it is enabled, so disabled attachments add no hits.
                if (tacticalItem.HasBashingAspect && 
                    tacticalItem.BashingAspect.IsChild &&
                    tacticalItem.OwnTags.Contains(this.BashingAspectDef.SubAddonCombinationTag) &&
                    tacticalItem.Enabled)
                {
                    yield return tacticalItem.BashingAspect;
                }
            }
            yield break;
        }

        // Token: 0x06001779 RID: 6009 RVA: 0x0001C3AB File Offset: 0x0001A5AB
        public IEnumerable<TacticalItemDef> GetBashingItemDefs()
        {
            // A parent reports its enabled children's item defs and not its own; with no enabled
            // children the sequence is empty. Others report their own item def.
            if (this.IsParent)
            {
                using (IEnumerator<BashingAspect> enumerator = this.GetEnabledChildAspects().GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        BashingAspect bashingAspect = enumerator.Current;
                        yield return bashingAspect.OwnerItem.TacticalItemDef;
                    }
                    yield break;
                }
            }
            yield return this.OwnerItem.TacticalItemDef;
            yield break;
        }

        // Token: 0x0600177A RID: 6010 RVA: 0x0008D0B8 File Offset: 0x0008B2B8
        public DamagePayload GetDamagePayload()
        {
            if (this.IsChild)
            {
                // A child always uses its parent's payload; with no parent aspect on a main addon
                // this throws.
                return this.GetParentAspect().GetDamagePayload();
            }
            if (this.BashingAspectDef.UseWeaponPayload && this.OwnerWeapon != null)
            {
                return this.OwnerWeapon.GetDamagePayload();
            }
            return this.BashingAspectDef.DamagePayload;
        }

        // Token: 0x0600177B RID: 6011 RVA: 0x0001C3BB File Offset: 0x0001A5BB
        public float GetDamage()
        {
            return this.GetDamagePayload().GenerateDamageValue(null);
        }

        // Token: 0x0600177C RID: 6012 RVA: 0x0008D0F4 File Offset: 0x0008B2F4
        public int GetProjectilesPerShot()
        {
            // A parent's hit count is the sum of its enabled children's projectiles per shot.
            // Example: two enabled children at 1 each give 2; none gives 0.
            if (!this.IsParent)
            {
                return this.GetDamagePayload().GenerateProjectilesPerShot(null);
            }
            int projectileCount = 0;
            foreach (BashingAspect bashingAspect in this.GetEnabledChildAspects())
            {
                projectileCount += bashingAspect.BashingAspectDef.DamagePayload.GenerateProjectilesPerShot(null);
            }
            return projectileCount;
        }

        // Token: 0x0600177D RID: 6013 RVA: 0x0001C3CE File Offset: 0x0001A5CE
        public float GetMaxRange()
        {
            return this.BashingAspectDef.MaxRange;
        }

        // Token: 0x0600177E RID: 6014 RVA: 0x0001C2F3 File Offset: 0x0001A4F3
        public Weapon TryGetWeapon()
        {
            return this.OwnerWeapon;
        }

        // Token: 0x0600177F RID: 6015 RVA: 0x0001C3DB File Offset: 0x0001A5DB
        public TacticalActor GetTacticalActor()
        {
            return this.OwnerItem.TacticalActor;
        }
    }
}
