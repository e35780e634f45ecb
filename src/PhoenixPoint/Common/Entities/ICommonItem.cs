/*
 * Item contract marked SerializeType: data and definition getters, conversion to tactical
 * ItemData, cloning, single-item extraction and creation from an ItemDef.
 */
using System.Diagnostics;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.Items;

namespace PhoenixPoint.Common.Entities
{
	[SerializeType]
	public interface ICommonItem
	{
		CommonItemData CommonItemData { [DebuggerStepThrough] get; }

		ItemDef ItemDef { [DebuggerStepThrough] get; }

		PhoenixPoint.Tactical.Entities.ItemData ToItemData();

		ICommonItem GetSingleItem();

		ICommonItem Clone();

		ICommonItem Create(ItemDef def);
	}
}
