/*
 * Holds a faction's facility buffs and a global production bonus, and folds them into a facility
 * component's final value. AddFacilityBuff and RemoveFacilityBuff change the list and then raise
 * the matching event, and AddGlobalProductionModifier raises GlobalModifierChanged, so listeners
 * can recompute. GetValue reads the list and bonus on every call rather than caching a result, and
 * a console command builds buffs for the Phoenix faction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents;
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.Entities.PhoenixBases
{
	public class GeoFactionFacilityBuffCollection : IEnumerable<GeoFactionFacilityBuff>, IEnumerable
	{
		/// <summary>
		/// Starts at 0 and is a running sum of bonuses added onto the multiplier, not a factor
		/// applied on top of it.
		/// </summary>
		public float GlobalProductionMultiplier { get; private set; }
		public GeoFacilityEventHandler FacilityBuffAdded;

		public GeoFacilityEventHandler FacilityBuffRemoved;

		public Action GlobalModifierChanged;

		public void AddFacilityBuff(GeoFactionFacilityBuff buff)
		{
			this.FacilityBuffs.Add(buff);
			// The event fires after the list changes, so handlers already see the new buff in the
			// list.
			GeoFacilityEventHandler facilityBuffAdded = this.FacilityBuffAdded;
			if (facilityBuffAdded == null)
			{
				return;
			}
			facilityBuffAdded(buff);
		}

		public void RemoveFacilityBuff(GeoFactionFacilityBuff buff)
		{
			// List.Remove drops only the first matching entry, and the event fires even when the
			// buff was not in the list.
			this.FacilityBuffs.Remove(buff);
			GeoFacilityEventHandler facilityBuffRemoved = this.FacilityBuffRemoved;
			if (facilityBuffRemoved == null)
			{
				return;
			}
			facilityBuffRemoved(buff);
		}

		public IEnumerator<GeoFactionFacilityBuff> GetEnumerator()
		{
			return this.FacilityBuffs.GetEnumerator();
		}
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.FacilityBuffs.GetEnumerator();
		}

		public void AddGlobalProductionModifier(float modValue)
		{
			GlobalProductionMultiplier += modValue;
			Action globalModifierChanged = GlobalModifierChanged;
			if (globalModifierChanged == null)
			{
				return;
			}
			globalModifierChanged();
		}

		/// <summary>
		/// A Set buff for the facility wins outright: the first one in list order returns its
		/// Amount, ignoring baseValue and every other modifier. Otherwise Add amounts sum onto
		/// addedValue and Multiply amounts sum onto multiplier, so multipliers stack additively.
		/// Example: base 10, Multiply buffs 0.5 and 0.25, an Add of 3 and a production component
		/// with global bonus 0.2 give 10 × 1.95 + 3 = 22.5.
		/// </summary>
		public float GetValue(PhoenixFacilityDef facility, GeoFacilityComponentDef component, float baseValue, float addedValue = 0f, float multiplier = 1f)
		{
			IEnumerable<GeoFactionFacilityBuff> buffsForFacility = from t in FacilityBuffs
				where t.FacilityDef == facility
				select t;
			GeoFactionFacilityBuff setBuff = buffsForFacility.FirstOrDefault((GeoFactionFacilityBuff t) => t.ModificationType == GeoFactionFacilityBuff.FacilityComponentModificationType.Set);
			if (setBuff != null)
			{
				return setBuff.Amount;
			}
			float totalAdded = addedValue;
			float totalMultiplier = multiplier;
			foreach (GeoFactionFacilityBuff facilityBuff in buffsForFacility)
			{
				switch (facilityBuff.ModificationType)
				{
				case GeoFactionFacilityBuff.FacilityComponentModificationType.Add:
					totalAdded += facilityBuff.Amount;
					break;
				case GeoFactionFacilityBuff.FacilityComponentModificationType.Multiply:
					totalMultiplier += facilityBuff.Amount;
					break;
				}
			}
			if (component.IsProductionComponent)
			{
				totalMultiplier += this.GlobalProductionMultiplier;
			}
			return baseValue * totalMultiplier + totalAdded;
		}

		/// <summary>
		/// Enum.Parse takes a member name such as Add, case-sensitive, or a number. The text
		/// "global" leaves FacilityDef null; any other text picks the first facility def whose name
		/// contains it, ignoring case, and First throws if none does.
		/// </summary>
		[ConsoleCommand(Command = "add_facility_buff", Description = "Give a facility buff to faction")]
		public static void AddFacilityBuff(IConsole console, string buffType, string modType, string amount)
		{
			GeoLevelController globalController = GeoLevelController._ConsoleGetLevelController();
			GeoFactionFacilityBuff.FacilityComponentModificationType modificationType = (GeoFactionFacilityBuff.FacilityComponentModificationType)Enum.Parse(typeof(GeoFactionFacilityBuff.FacilityComponentModificationType), modType);
			
			PhoenixFacilityDef facilityDef = null;
			if (buffType == "global")
			{
				console.WriteLine("Adding a global facility buff to the Phoenix faction");
			}
			else
			{
				facilityDef = GameUtl.GameComponent<DefRepository>().GetAllDefs<PhoenixFacilityDef>().First((PhoenixFacilityDef t) => t.name.IndexOf(buffType, StringComparison.OrdinalIgnoreCase) >= 0);
			}
			globalController.PhoenixFaction.FacilityBuffs.AddFacilityBuff(new GeoFactionFacilityBuff(facilityDef, modificationType, float.Parse(amount)));
		}

		public delegate void GeoFacilityEventHandler(GeoFactionFacilityBuff buff);
		public List<GeoFactionFacilityBuff> FacilityBuffs { get; set; } = new List<GeoFactionFacilityBuff>();
	}
}
