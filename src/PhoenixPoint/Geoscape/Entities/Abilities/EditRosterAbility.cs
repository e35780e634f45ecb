/*
 * Geoscape ability that adds nothing to GeoAbility's default behaviour.
 */
namespace PhoenixPoint.Geoscape.Entities.Abilities;

public class EditRosterAbility : GeoAbility
{
}
