/*
 * An objective triggered when a TacticalActor moves onto a tile inside its box collider. While in
 * play it listens to the level's tile-move event. It keeps the set of actors currently inside, so
 * an actor triggers only on entering, and it defers the trigger by a frame. It deactivates itself
 * when no floor-layer geometry overlaps its box.
 */
using System.Collections.Generic;
using Base.Core;
using Base.Entities;
using Base.Serialization.General;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.Objectives
{
	[RequireComponent(typeof(BoxCollider))]
	[SerializeType(InheritCustomCreateFrom = typeof(ActorComponent))]
	public class TacticalZoneObjective : TacticalObjective
	{
		private BoxCollider _boxTrigger;

		/// <summary>
		/// Actors whose latest tile was inside the box. Leaving removes an actor, so entering again
		/// can trigger again.
		/// </summary>
		private HashSet<TacticalActorBase> _actorsInContact = new HashSet<TacticalActorBase>();

		public override void Initialize()
		{
			base.Initialize();
			_boxTrigger = GetComponent<BoxCollider>();
			// Marked as a trigger so the box does not act as a solid collider.
			_boxTrigger.isTrigger = true;
		}

		protected override void OnEnterPlay()
		{
			base.OnEnterPlay();
			TacticalLevel.ActorMovedInNewTileEvent += OnActorMovedInANewTile;
			CheckSupportAndDisable();
		}

		public override void OnExitPlay()
		{
			base.OnExitPlay();
			TacticalLevel.ActorMovedInNewTileEvent -= OnActorMovedInANewTile;
		}

		private void OnActorMovedInANewTile(TacticalActorBase actor, Vector3 oldTilePos, Vector3 newTilePos)
		{
			if (!(actor is TacticalActor))
			{
				return;
			}
			bool inside = _boxTrigger.bounds.Contains(newTilePos);
			bool wasInside = _actorsInContact.Contains(actor);
			if (inside && !wasInside)
			{
				_actorsInContact.Add(actor);
				// The trigger runs on the next frame through the level's timing coroutine rather
				// than inside the move event.
				TacticalLevel.Timing.Start(TriggerForActor(actor), NextUpdate.NextFrame, false, null);
			}
			else if (!inside && wasInside)
			{
				_actorsInContact.Remove(actor);
			}
		}

		private IEnumerator<NextUpdate> TriggerForActor(TacticalActorBase actor)
		{
			// The actor may have become inactive during the frame's delay, and inactive actors do
			// not trigger.
			if (actor.IsActive)
			{
				TriggerObjective(actor);
			}
			yield break;
		}

		private void CheckSupportAndDisable()
		{
			Bounds bounds = GetComponent<Collider>().bounds;
			// Grows the box height by 0.2 (0.1 above and below), so floor just touching the box
			// still counts as support.
			bounds.Expand(new Vector3(0f, 0.2f, 0f));
			if (!Physics.CheckBox(bounds.center, bounds.extents, Quaternion.identity, UnityLayers.FloorAllMask))
			{
				base.gameObject.SetActive(value: false);
			}
		}

		public override void OnSupportStructChanged()
		{
			// Once deactivated for lack of support, further support changes are ignored.
			if (base.gameObject.activeInHierarchy)
			{
				base.OnSupportStructChanged();
				CheckSupportAndDisable();
			}
		}
	}
}
