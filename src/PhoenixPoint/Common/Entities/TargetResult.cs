/*
 * Sequential target kinds 0 to 10; ActorAndPosition is 3, the sum of Actor and Position.
 */
using UnityEngine;

namespace PhoenixPoint.Common.Entities
{
	public enum TargetResult
	{
		None = 0,
		Actor = 1,
		Position = 2,
		ActorAndPosition = 3,
		Direction = 4,
		InventoryItem = 5,
		InventoryCompatibleItemEquipmentPair = 6,
		ItemContainer = 7,
		InventoryComponent = 8,
		Crate = 9,
		Voxel = 10
	}
}
