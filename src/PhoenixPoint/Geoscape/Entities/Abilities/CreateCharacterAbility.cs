/*
 * Lets a site spend its owner's resources to create one new character and attach it to that site.
 * GetTargets offers the site itself as the only target while the owner can pay the def's Cost.
 * GetDisabledStateInternal reports a shortage with a state chosen by the def's source type.
 * Activate picks a unit class, charges the wallet, has the level build a character of that class
 * for the owner, then adds it to the site.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Entities;
using Base.Entities.Abilities;
using Base.Utils;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Abilities;

public class CreateCharacterAbility : GeoAbility
{
	public CreateCharacterAbilityDef CreateCharacterAbilityDef
	{
		get
		{
			return (CreateCharacterAbilityDef)BaseDef;
		}
	}

	/// <summary>
	/// True exactly when the overridden GetTargets below yields the source site, which needs a site
	/// actor whose owner can pay Cost.
	/// </summary>
	public override bool HasValidTargets => GetTargets().Any();

	protected override AbilityDisabledState GetDisabledStateInternal(IgnoredAbilityDisabledStatesFilter filter)
	{
		// Only site actors are cost-checked here; any other actor falls through to the default
		// no-target check.
		if (GeoActor is GeoSite && !(GeoActor as GeoSite).Owner.Wallet.HasResources(CreateCharacterAbilityDef.Cost))
		{
			if (CreateCharacterAbilityDef.CharacterSourceType == CreateCharacterAbilityDef.SourceType.FactionGroundVehicles)
			{
				return AbilityDisabledState.NotEnoughBuildResourcesArmadillo;
			}
			return AbilityDisabledState.NotEnoughBuildResourcesSoldier;
		}
		return GetDisabledStateDefaults(filter);
	}

	private TacUnitClassDef GetUnitClassToCreate(GeoActor sourceActor)
	{
		switch (CreateCharacterAbilityDef.CharacterSourceType)
		{
		// Only the Classes source yields a class, picked at random from the def's Classes array;
		// the two faction sources throw NotSupportedException.
		default:
			if (CreateCharacterAbilityDef.CharacterSourceType != CreateCharacterAbilityDef.SourceType.Classes)
			{
				throw new InvalidOperationException("Invalid CharacterSourceType for " + CreateCharacterAbilityDef.name + "!");
			}
			return UnityUtil.GetRandomElement(CreateCharacterAbilityDef.Classes, null);
		case CreateCharacterAbilityDef.SourceType.FactionSoldiers:
		case CreateCharacterAbilityDef.SourceType.FactionGroundVehicles:
			throw new NotSupportedException();
		}
	}

	public override IEnumerable<GeoAbilityTarget> GetTargets(GeoTargetData targetData, GeoActor sourceActor, Vector3 sourcePosition)
	{
		if (sourceActor is GeoSite && (sourceActor as GeoSite).Owner.Wallet.HasResources(CreateCharacterAbilityDef.Cost))
		{
			yield return new GeoAbilityTarget
			{
				Actor = sourceActor,
				GameObject = ((Component)sourceActor).gameObject,
				Position = sourceActor.WorldPosition
			};
		}
	}

	public override void Activate(object parameter = null)
	{
		base.Activate(parameter);
		GeoAbilityTarget defaultTarget = GetDefaultTarget(parameter);
		if (defaultTarget.Actor is GeoSite)
		{
			GeoSite geoSite = defaultTarget.Actor as GeoSite;
			// The class is picked before the wallet is charged, so a source type that throws
			// leaves the owner's resources untouched.
			TacUnitClassDef unitClassToCreate = GetUnitClassToCreate(geoSite);
			geoSite.Owner.Wallet.Take(CreateCharacterAbilityDef.Cost, OperationReason.Purchase);
			GeoCharacter unit = geoSite.GeoLevel.CreateCharacterFromClass(unitClassToCreate, geoSite.Owner);
			geoSite.AddCharacter(unit);
		}
	}
}
