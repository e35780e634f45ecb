namespace PhoenixPoint.Common.Core
{
	/// <summary>
	/// Identifies a diplomatic party; relations are kept by this key.
	/// </summary>
	public interface IDiplomaticPartyKey
	{
	}
}
