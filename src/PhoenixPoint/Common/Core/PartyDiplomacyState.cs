/*
 * None is -1; the other eight states count up from Conflict at 0.
 */
namespace PhoenixPoint.Common.Core
{
	public enum PartyDiplomacyState
	{
		None = -1,
		Conflict,
		Hostile,
		Unfriendly,
		Suspicious,
		Neutral,
		Friendly,
		Pact,
		Allied
	}
}
