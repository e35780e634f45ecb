/*
 * Exposes an AddonsManager through a single read-only property.
 */
namespace PhoenixPoint.Common.Entities.Addons
{
	public interface IAddonsManagerProvider
	{
		AddonsManager AddonsManager { get; }
	}
}
