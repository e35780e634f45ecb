/*
 * Tactical ability that scales damage of one damage type by a fixed factor taken from its def. It
 * exposes this through IDamageMultiplier, so damage code can ask whether the ability applies to a
 * hit and by how much.
 */
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Abilities;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Eventus;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	public class DamageMultiplierAbility : TacticalAbility, IDamageMultiplier
	{
		public DamageMultiplierAbilityDef DamageMultiplierAbilityDef
		{
			get
			{
				return this.Def<DamageMultiplierAbilityDef>();
			}
		}

		public override bool HasValidTargets
		{
			get
			{
				return true;
			}
		}

		public DamageMultiplierType MultiplierType
		{
			get
			{
				return this.DamageMultiplierAbilityDef.MultiplierType;
			}
		}

		public bool AffectsDamageType(DamageTypeBaseEffectDef damageType)
		{
			// Matches only the single damage type set on the def, so a null DamageTypeDef matches
			// only a null argument.
			return this.DamageMultiplierAbilityDef.DamageTypeDef == damageType;
		}

		public float GetMultiplier(object source, IDamageReceiver target)
		{
			// Source and target are ignored, so the same factor applies to every hit of the
			// matching type.
			return this.DamageMultiplierAbilityDef.Multiplier;
		}
	}
}
