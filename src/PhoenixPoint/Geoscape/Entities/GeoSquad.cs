/*
 * Holds a squad's serialized list of tactical units and offers filtered views of it. These are all
 * characters, then humans, vehicles and standalone actors chosen by class flags, plus mutation
 * classes. Each view enumerates Units again when iterated, so it reflects later changes to the
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Serialization.General;

namespace PhoenixPoint.Geoscape.Entities;

[SerializeType]
public class GeoSquad
{
	public IEnumerable<GeoCharacter> Soldiers => Characters.Where((GeoCharacter p) => p.ClassDef.IsHuman);

	public IEnumerable<GeoCharacter> Vehicles => Characters.Where((GeoCharacter p) => p.ClassDef.IsVehicle);

	public IEnumerable<GeoCharacter> Characters => Units.OfType<GeoCharacter>();

	public IEnumerable<GeoAlienMutationClass> MutationClasses => Units.OfType<GeoAlienMutationClass>();

	public IEnumerable<GeoCharacter> StandaloneCharacters => Characters.Where((GeoCharacter c) => c.ClassDef.IsTacticalStandaloneActor);

	[SerializeMember]
	public readonly List<GeoTacUnit> Units = new List<GeoTacUnit>();

	public GeoSquad()
	{
	}

	public GeoSquad(IEnumerable<GeoTacUnit> units)
	{
		Units.AddRange(units);
	}
}
