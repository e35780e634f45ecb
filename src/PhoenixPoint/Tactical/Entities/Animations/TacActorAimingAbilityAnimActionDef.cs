/*
 * Animation action def for aiming abilities. Match accepts an AimingAbilityContext only when its
 * ability, target height, sub-items and equipment all fit this def's lists and hand count.
 * ValidateObject logs an error when the ability list, IK weight curve or clip is missing.
 */
using System;
using Base.Defs;
using Base.Entities.Abilities;
using Base.Serialization.General;
using Base.Utils;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Tactical.Animations;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Animations
{
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public class TacActorAimingAbilityAnimActionDef : TacActorAnimActionBaseDef
	{
		public AbilityDef[] AbilityDefs;
		/// <summary>
		/// The default range is infinite in both directions, so any target height passes.
		/// </summary>
		public RangeData TargetHeight = new RangeData { Min = float.NegativeInfinity, Max = float.PositiveInfinity };

		public int NumberOfHands;

		public EquipmentDef[] EquipmentDefs;
		public TacticalItemDef[] SubItems;

		public AnimationCurve AimIKWeightCurve;

		public AnimationClip Clip;
		public AnimatorParamDef SubAnimParam;

		public override void ValidateObject()
		{
			base.ValidateObject();
			if (AbilityDefs == null
				|| AbilityDefs.Length == 0
				|| AimIKWeightCurve == null
				|| Clip == null)
			{
				Debug.LogError($"AnimAction {name} is missing some data.", this);
			}
		}

		public override bool Match(object context)
		{
			if (!(context is AimingAbilityContext))
			{
				return false;
			}
			AimingAbilityContext aimingAbilityContext = context as AimingAbilityContext;
			// A context that has an ability must find it in AbilityDefs. A null ability passes
			// only when AbilityDefs holds no null entry.
			if ((aimingAbilityContext.Ability != null) != (Array.IndexOf(AbilityDefs, aimingAbilityContext.Ability) >= 0))
			{
				return false;
			}
			if (!TargetHeight.IsInRange(aimingAbilityContext.TargetHeight))
			{
				return false;
			}
			if (aimingAbilityContext.SubItems != null)
			{
				foreach (TacticalItemDef subItem in aimingAbilityContext.SubItems)
				{
					// Every sub-item must be listed, and one unlisted item rejects the action.
					if (Array.IndexOf(SubItems, subItem) < 0)
					{
						return false;
					}
				}
			}
			if (aimingAbilityContext.Equipment == null)
			{
				// With no equipment, only defs needing zero or fewer hands match.
				return NumberOfHands <= 0;
			}
			if (EquipmentDefs.Length != 0)
			{
				return Array.IndexOf(EquipmentDefs, aimingAbilityContext.Equipment) >= 0;
			}
			// A negative NumberOfHands is a wildcard: -1 matches any HandsToUse, while 2 matches
			// only 2.
			return aimingAbilityContext.Equipment.HandsToUse == NumberOfHands || NumberOfHands < 0;
		}

		public class AimingAbilityContext
		{
			public AbilityDef Ability;
			public EquipmentDef Equipment;
			public TacticalItemDef[] SubItems;
			public float TargetHeight;
		}
	}
}
