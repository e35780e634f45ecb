/*
 * Holds one selection query's data together: the ray, its raw RaycastHit, a grid position, and an
 * actor and an item reference.
 */
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;
namespace PhoenixPoint.Tactical.View
{
	public struct SelectionInfo
	{
		public RaycastHit RawHit;

		public Vector3 ActionGridPos;

		public TacticalActorBase Actor;

		public TacticalItem Item;

		public Ray Ray;
	}
}
