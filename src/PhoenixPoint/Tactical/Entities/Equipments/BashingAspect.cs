/*
 * Supplies melee bash damage for a tactical item, choosing the payload and projectile count from
 * the aspect's role in its def. A standalone aspect uses its def's payload, or the owning weapon's
 * payload when the def asks for it. A child aspect defers to the parent aspect found among the
 * owner item's main addons. A parent aspect gathers its enabled child aspects from the owner's
 * sub-addons by the def's combination tag. OwnerWeapon is set only in SetOwnerItem and stays null
 * when the owner is not a Weapon.
 */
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
    public class BashingAspect : TacticalItemAspectBase, IDamageDealer
    {
        public BashingAspectDef BashingAspectDef
        {
            get
            {
                return this.Def<BashingAspectDef>();
            }
        }

        public bool IsParent
        {
            get
            {
                return BashingAspectDef.AspectType.Equals(BashingAspectDef.BashingAspectType.Parent);
            }
        }

        public bool IsChild
        {
            get
            {
                return BashingAspectDef.AspectType.Equals(BashingAspectDef.BashingAspectType.Child);
            }
        }

        public Weapon OwnerWeapon { get; private set; }

        /// <summary>
        /// Caching the owner as a Weapon here is what lets GetDamagePayload use the weapon's
        /// payload; a non-weapon owner leaves OwnerWeapon null and the def payload is used.
        /// </summary>
        public override void SetOwnerItem(TacticalItem item)
        {
            base.SetOwnerItem(item);
            this.OwnerWeapon = (item as Weapon);
        }

        /// <summary>
        /// Returns the bashing aspect of the first main addon that is a TacticalItem whose aspect
        /// is a Parent, or null when none is found; GetDamagePayload calls through the result
        /// without a check, so a child aspect needs a parent among the main addons.
        /// </summary>
        private BashingAspect GetParentAspect()
        {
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

        /// <summary>
        /// Lazily yields sub-addon aspects that are Child type, carry this def's
        /// SubAddonCombinationTag and belong to an enabled item, so each enumeration re-reads the
        /// current enabled state.
        /// </summary>
        private IEnumerable<BashingAspect> GetEnabledChildAspects()
        {
            foreach (var tacticalItem in this.OwnerItem.GetAllSubaddons().OfType<TacticalItem>())
            {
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

        /// <summary>
        /// A parent yields the item defs of its enabled children and not its own, which may be
        /// nothing at all; any other role yields only its own item def. Example: a parent with two
        /// enabled children yields those two defs.
        /// </summary>
        public IEnumerable<TacticalItemDef> GetBashingItemDefs()
        {
            if (this.IsParent)
            {
                using (IEnumerator<BashingAspect> enumerator = this.GetEnabledChildAspects().GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        BashingAspect bashingAspect = enumerator.Current;
                        yield return bashingAspect.OwnerItem.TacticalItemDef;
                    }
                    // Ends the sequence here so a parent never reaches the own-def yield below.
                    yield break;
                }
            }
            yield return this.OwnerItem.TacticalItemDef;
            yield break;
        }

        /// <summary>
        /// A child takes its parent's result, and since that parent is Parent type the call goes
        /// only one level deep; otherwise the weapon payload wins when UseWeaponPayload is set and
        /// the owner is a Weapon, else the def payload.
        /// </summary>
        public DamagePayload GetDamagePayload()
        {
            if (this.IsChild)
            {
                return this.GetParentAspect().GetDamagePayload();
            }
            if (this.BashingAspectDef.UseWeaponPayload && this.OwnerWeapon != null)
            {
                return this.OwnerWeapon.GetDamagePayload();
            }
            return this.BashingAspectDef.DamagePayload;
        }

        public float GetDamage()
        {
            return this.GetDamagePayload().GenerateDamageValue(null);
        }

        /// <summary>
        /// A parent adds up each enabled child's own def payload and ignores its own payload; for
        /// example three children at one projectile each give 3, and no enabled children give 0.
        /// </summary>
        public int GetProjectilesPerShot()
        {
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

        /// <summary>
        /// Range comes from this aspect's own def whatever its role; a child does not take its
        /// parent's range.
        /// </summary>
        public float GetMaxRange()
        {
            return this.BashingAspectDef.MaxRange;
        }

        public Weapon TryGetWeapon()
        {
            return this.OwnerWeapon;
        }

        public TacticalActor GetTacticalActor()
        {
            return this.OwnerItem.TacticalActor;
        }
    }
}
