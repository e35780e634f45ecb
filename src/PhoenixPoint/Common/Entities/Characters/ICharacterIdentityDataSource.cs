/*
 * Generates a random soldier identity; sex defaults to GeoCharacterSex.None when omitted.
 */
using PhoenixPoint.Geoscape.Entities;

namespace PhoenixPoint.Common.Entities.Characters
{
	public interface ICharacterIdentityDataSource
	{
		CharacterIdentity GenerateRandomSoldierIdentity(GeoCharacterSex sex = GeoCharacterSex.None);
	}
}
