/*
 * A party that exposes a key and its diplomacy object.
 */
namespace PhoenixPoint.Common.Core
{
	public interface IDiplomaticParty
	{
		IDiplomaticPartyKey Key { get; }

		PartyDiplomacy Diplomacy { get; }
	}
}
