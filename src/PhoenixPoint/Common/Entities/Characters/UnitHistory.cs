/*
 * Records a unit's history entries in a serialized list, added either whole or built from a type
 * and points, and read back as a list.
 */
using Base.Serialization.General;
using System.Collections.Generic;
using System.Linq;
namespace PhoenixPoint.Common.Entities.Characters
{
	[SerializeType]
	public class UnitHistory
	{
		[SerializeMember]
		private List<UnitHistoryItem> _items = new List<UnitHistoryItem>();
		public void AddBaseItem(UnitHistoryItemType type, float points = 0f)
		{
			UnitHistoryItem item = new UnitHistoryItem(type, points);
			AddItem(item);
		}
		public void AddItem(UnitHistoryItem item)
		{
			this._items.Add(item);
		}
		public List<UnitHistoryItem> GetItemsList()
		{
			// ToList builds a new list, so callers adding or removing entries leave the stored
			// history unchanged.
			return _items.ToList();
		}
	}
}
