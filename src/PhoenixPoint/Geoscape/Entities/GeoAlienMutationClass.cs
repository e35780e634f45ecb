/*
 * Models an alien geoscape unit built from a mutation class: a list of body-part items, optional
 * equipment, and a deployment cost used in tactical deployment. GenerateRandomFromMutationClass
 * picks a body-part variation from the alien faction's available parts and may add one weapon
 * within the class's weapon budget. CreateDeployData turns the unit into character data plus
 * deploy settings. PickItemsForAddon is a separate recursive helper that fills a list with parts
 * for an addon's slots. Serialization creates instances through the id-only constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Levels;
using Base.Serialization;
using Base.Serialization.General;
using Base.Utils;
using Base.Utils.Dbg;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Levels.ActorDeployment;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Missions;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Tactical.Entities.ActorsInstance;
using PhoenixPoint.Tactical.Entities.Equipments;

namespace PhoenixPoint.Geoscape.Entities
{
    [SerializeType]
    public class GeoAlienMutationClass : GeoTacUnit
    {
        public IEnumerable<TacticalItemDef> BodyParts
        {
            get
            {
                return this._bodyParts;
            }
        }

       
		public AlienMutationClassDef MutationClassDef
		{
			get
			{
				// The full constructor passes an AlienMutationClassDef as the class def, which
				// this cast relies on.
				return (AlienMutationClassDef)this.ClassDef;
			}
		}

        

        public override string GetName()
        {
            return this.ViewElementDef.DisplayName1.Localize(null);
        }

        
		[SerializeMember]
		private readonly List<TacticalItemDef> _bodyParts;

        
		[SerializeMember]
		public readonly List<TacticalItemDef> Equipment = new List<TacticalItemDef>();

        /// <summary>
        /// Leaves _bodyParts unset; used only by CreateMutationClass during deserialization.
        /// </summary>
        private GeoAlienMutationClass(GeoTacUnitId id) : base(id)
        {

        }

        private GeoAlienMutationClass(GeoTacUnitId id, AlienMutationClassDef mutationClassDef, List<TacticalItemDef> bodyParts, GeoFaction faction, int deployment)
			: base(id, mutationClassDef, faction, deployment)
		{
			this._bodyParts = bodyParts;
		}

		public static GeoAlienMutationClass GenerateRandomFromMutationClass(GeoTacUnitId id, AlienMutationClassDef mutationClass, GeoFaction faction, IEnumerable<GeoAlienMutationClass> skipVariations = null)
		{
			GeoLevelController levelController = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
			GeoAlienFaction alienFaction = levelController.AlienFaction;
			AlienMutationClassDef.MutationItemVariation mutationItemVariation = null;
			// Any exception from variation selection is logged and treated the same as finding no
			// variation, so the method returns null.
			try
			{
				mutationItemVariation = mutationClass.GetRandomVariation(alienFaction.GetAvailableBodyparts(), skipVariations);
			}
			catch (Exception ex)
			{
				Diag.LogError(ex.Message, null);
			}
			if (mutationItemVariation == null)
			{
				return null;
			}
			// The body cost is both the unit's starting deployment cost and the input to the
			// weapon budget.
			int bodyCost = mutationItemVariation.DeploymentCost;
			GeoAlienMutationClass geoAlienMutationClass = new GeoAlienMutationClass(id, mutationClass, mutationItemVariation.Items, faction, bodyCost);
			if (mutationClass.GetUsableWeaponTags().Any<ItemTypeTagDef>())
			{
				int weaponBudget = mutationClass.GetWeaponBudget(bodyCost);
				if (weaponBudget > 0)
				{
					List<ItemTypeTagDef> usableWeaponTags = mutationClass.GetUsableWeaponTags().ToList<ItemTypeTagDef>();
					List<TacticalItemDef> availableFactionEquipment = levelController.GetAvailableFactionEquipment(false);
					// Drops every item costing more than the budget or carrying none of the usable
					// weapon tags. Example: with a budget of 4, an item costing 3 with a matching
					// tag stays, and one costing 5 is removed.
					availableFactionEquipment.RemoveAll((TacticalItemDef w) => w.DeploymentCost > weaponBudget || !usableWeaponTags.Any((ItemTypeTagDef t) => w.Tags.Contains(t)));
					if (availableFactionEquipment.Count > 0)
					{
						TacticalItemDef weapon = availableFactionEquipment.GetRandomElement(null);
						geoAlienMutationClass.Equipment.Add(weapon);
						// The weapon's cost is added on top, so a body cost of 10 plus a weapon
						// costing 3 gives 13.
						geoAlienMutationClass.DeploymentCost += weapon.DeploymentCost;
					}
				}
			}
			return geoAlienMutationClass;
		}

		public static void PickItemsForAddon(AddonDef addon, IEnumerable<TacticalItemDef> allParts, List<TacticalItemDef> outItems)
		{
			// The cast gives null for a slot that is not an ItemSlotDef; such slots are
			// skipped.
			foreach (ItemSlotDef slot in from bind in addon.ProvidedSlots
			where bind.ProvidedSlot is ItemSlotDef
			select bind.ProvidedSlot as ItemSlotDef)
			{
				// Required slots are always tried; optional slots are tried with a 50% chance,
				// since Range(0, 100) on ints returns 0 to 99.
				if (!slot.Optional || UnityEngine.Random.Range(0, 100) < 50)
				{
					List<TacticalItemDef> compatibleParts = (from a in allParts
					where a.IsCompatibleWithSlotFrom(slot, addon)
					select a).ToList<TacticalItemDef>();
					if (compatibleParts.Count > 0)
					{
						TacticalItemDef pickedPart = compatibleParts.GetRandomElement(null);
						outItems.Add(pickedPart);
						// The picked part is passed in as the next addon, so slots it provides are
						// filled in turn. Recursion ends at parts with no item slots or when no
						// compatible part is found.
						GeoAlienMutationClass.PickItemsForAddon(pickedPart, allParts, outItems);
					}
				}
			}
		}

		public override ActorDeployData CreateDeployData()
		{
			TacCharacterData tacCharacterData = new TacCharacterData
			{
				ComponentSetTemplate = this.ClassDef.TemplateComponentSetDef,
				BodypartItems = this._bodyParts.ToArray(),
				EquipmentItems = this.Equipment.ToArray<TacticalItemDef>(),
				Id = this.Id
			};
			// The unit may deploy at the start or as a reinforcement, is never unique, must not
			// fail to spawn, and is weighted by its class's ChanceWeight.
			return new ActorDeployData(tacCharacterData)
			{
				ActorTags = this.ClassDef.DeploymentTags.ToList<ActorDeploymentTagDef>(),
				CanBeInitialDeployment = true,
				CanBeReinforcement = true,
				CanFailToSpawn = false,
				Unique = false,
				DeployCost = this.DeploymentCost,
				ChanceWeight = this.MutationClassDef.ChanceWeight
			};
		}

		public override string ToString()
		{
			return $"{this.ViewElementDef.Name} ({this.DeploymentCost})";
		}

        [SerializeCustomCreate]
		private static GeoTacUnit CreateMutationClass(SerializedObjectData serObj, GeoTacUnitId Id)
		{
			return new GeoAlienMutationClass(Id);
		}
	}
}
