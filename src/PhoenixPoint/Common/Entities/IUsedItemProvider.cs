/*
 * Exposes a used Item through a single getter method.
 */
using PhoenixPoint.Common.Entities.Items;

namespace PhoenixPoint.Common.Entities
{
	public interface IUsedItemProvider
	{
		Item GetUsedItem();
	}
}
