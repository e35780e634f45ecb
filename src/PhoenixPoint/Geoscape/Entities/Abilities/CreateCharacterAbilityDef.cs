/*
 * Asset holding the settings that decide where CreateCharacterAbility draws new units from.
 */
using Base.Entities.Abilities;
using PhoenixPoint.Common.Entities;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Abilities;

[CreateAssetMenu(fileName = "CreateCharacterAbilityDef", menuName = "Defs/Abilities/Geoscape/CreateCharacterAbilityDef")]
public class CreateCharacterAbilityDef : GeoAbilityDef
{
	public enum SourceType
	{
		/// <summary>
		/// Only the Classes value can be used by CreateCharacterAbility; the other two values throw
		/// there.
		/// </summary>
		FactionSoldiers,
		FactionGroundVehicles,
		Classes
	}

	[Tooltip("Where to pick units from")]
	public SourceType CharacterSourceType;

	[Tooltip("Pick random from all classes, if source is Classes ")]
	public TacUnitClassDef[] Classes;
}
