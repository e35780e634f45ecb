using Base.Serialization.General;

namespace PhoenixPoint.Common.Core
{
	/// <summary>
	/// Identifies a diplomatic party; relations are kept by this key, and saved with it.
	/// </summary>
	[SerializeType]
	public interface IDiplomaticPartyKey
	{
	}
}
