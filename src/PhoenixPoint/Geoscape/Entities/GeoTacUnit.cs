/*
 * Base record for a unit taken into tactical combat, holding a serialized id, class def, faction
 * def and deployment cost. The faction is stored as a def and looked up through the current
 * level's controller on every read. Setting the faction passes the old and new defs to the virtual
 * FactionChanged for subclasses. CreateDeployData turns the unit into a deploy entry built from
 * its class template and tags.
 */
using System;
using System.Linq;
using Base.Core;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Levels.ActorDeployment;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Tactical.Entities.ActorsInstance;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities;

[SerializeType]
public class GeoTacUnit
{
	[SerializeMember]
	private readonly GeoTacUnitId _id;

	[SerializeMember]
	public bool TemporaryUnit;

	[SerializeMember]
	private readonly TacUnitClassDef _classDef;

	[SerializeMember]
	private GeoFactionDef _factionDef;

	public GeoTacUnitId Id => _id;

	public TacUnitClassDef ClassDef => _classDef;

	[SerializeMember]
	public int DeploymentCost { get; set; }

	protected GeoFactionDef FactionDef => _factionDef;

	public GeoFaction Faction
	{
		get
		{
			return GameUtl.CurrentLevel().GetComponent<GeoLevelController>().GetFaction(_factionDef);
		}
		set
		{
			// The previous def is kept so FactionChanged receives both sides of the change.
			GeoFactionDef factionDef = _factionDef;
			_factionDef = value.Def;
			FactionChanged(factionDef, _factionDef);
		}
	}

	public ViewElementDef ViewElementDef => ClassDef.ClassViewElementDef;

	public GeoTacUnit(GeoTacUnitId id, TacUnitClassDef classDef, GeoFaction faction, int deploymentCost = 0)
		: this(id)
	{
		if (classDef == null)
		{
			throw new ArgumentNullException("classDef");
		}
		if (faction == null)
		{
			throw new ArgumentNullException("faction");
		}
		DeploymentCost = deploymentCost;
		_classDef = classDef;
		_factionDef = faction.Def;
	}

	protected GeoTacUnit(GeoTacUnitId id)
	{
		_id = id;
	}

	/// <summary>
	/// Deserialization builds the unit from its id alone, which skips the null checks in the public
	/// constructor.
	/// </summary>
	[SerializeCustomCreate]
	private static GeoTacUnit CustomCreateUnit(SerializedObjectData serObj, GeoTacUnitId Id)
	{
		return new GeoTacUnit(Id);
	}

	protected virtual void FactionChanged(GeoFactionDef oldFactionDef, GeoFactionDef newFactionDef)
	{
	}

	public virtual string GetName()
	{
		return ViewElementDef.DisplayName1.Localize();
	}

	public virtual ActorDeployData CreateDeployData()
	{
		return new ActorDeployData(new TacCharacterData
		{
			ComponentSetTemplate = ClassDef.TemplateComponentSetDef,
			Id = Id
		})
		{
			// ToList copies the class tags, so changing the deploy entry's list leaves the class
			// def untouched. The unit can deploy at the start or as a reinforcement and may not
			// fail to spawn.
			ActorTags = ClassDef.DeploymentTags.ToList(),
			CanBeInitialDeployment = true,
			CanBeReinforcement = true,
			CanFailToSpawn = false,
			Unique = true,
			DeployCost = DeploymentCost,
			ChanceWeight = 1f
		};
	}
}
