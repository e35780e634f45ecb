/*
 * Runs a destructible sliding door in a tactical level that opens for a navigating actor and later
 * closes itself. Open hides and disables its renderers and colliders, raises a counter and plays
 * the open event from its def. Close reverses those steps. At each turn start, StartTurn closes
 * the door once the remembered actor's bounds no longer overlap an enlarged door box. It also
 * checks whether any non-door geometry still surrounds the door. If nothing supports the door, it
 * is broken or stripped and deactivated. Open and Close run that support check first and do
 * nothing once it destroys the door.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Entities;
using Base.Eventus;
using Base.Serialization.General;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Eventus;
using PhoenixPoint.Tactical.Levels.Destruction;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels
{
	[SerializeType(InheritCustomCreateFrom = typeof(ActorComponent))]
	public class SlidingDoor : TacticalActorBase
	{
		/// <summary>
		/// Open means the open counter is positive. Each Open call from play raises it and each
		/// Close lowers it.
		/// </summary>
		public bool IsOpen
		{
			get
			{
				return this._open > 0;
			}
		}

		public SlidingDoorDef SlidingDoorDef
		{
			get
			{
				return (SlidingDoorDef)this.BaseDef;
			}
		}

		/// <summary>
		/// Looks up the manager on first use and reuses that instance afterwards.
		/// </summary>
		public EventusManager Eventus
		{
			get
			{
				if (this._eventus == null)
				{
					this._eventus = GameUtl.GameComponent<EventusManager>();
				}
				return this._eventus;
			}
		}

		/// <summary>
		/// Returns true only on the call that destroys the door. Once the door is marked destroyed,
		/// GetAABB fails and later calls return false.
		/// </summary>
		private bool CheckSupportsAndDestroy()
		{
			Vector3 boxCentre;
			Vector3 boxMin;
			Vector3 boxMax;
			if (this.GetAABB(out boxCentre, out boxMin, out boxMax))
			{
				// Widens the door bounds by 0.1 on x and z and trims 0.2 from top and bottom. For
				// bounds (0,0,0)-(2,3,0.2), the box becomes (-0.1,0.2,-0.1)-(2.1,2.8,0.3), with
				// centre (1,1.5,0.1) and extents (1.1,1.3,0.2).
				boxMin += new Vector3(-0.1f, 0.2f, -0.1f);
				boxMax += new Vector3(0.1f, -0.2f, 0.1f);
				boxCentre = (boxMin + boxMax) / 2f;
				Vector3 boxExtents = (boxMax - boxMin) / 2f;
				Collider[] overlaps = Physics.OverlapBox(boxCentre, boxExtents, Quaternion.identity, (int)UnityLayers.BlockingAll, QueryTriggerInteraction.Ignore);
				List<Collider> supports = new List<Collider>();
				foreach (Collider collider in overlaps)
				{
					// The door's own colliders and those of any other sliding door do not count as
					// support.
					if (!(collider.gameObject == base.gameObject) && !collider.GetComponentInParent<SlidingDoor>())
					{
						supports.Add(collider);
					}
				}
				if (supports.Count == 0)
				{
					Breakable doorBreakable = base.GetComponentInChildren<Breakable>();
					// A closed door with a Breakable child is shattered with heavy damage at the
					// box centre. An open door, or one without a Breakable, has its colliders and
					// renderers removed and is deactivated.
					if (doorBreakable && !this.IsOpen)
					{
						doorBreakable.ApplyDamage(boxCentre, 0.5f, 1000f);
					}
					else
					{
						foreach (Collider childCollider in base.GetComponentsInChildren<Collider>())
						{
							UnityEngine.Object.Destroy(childCollider);
						}
						foreach (Renderer renderer in base.GetComponentsInChildren<Renderer>())
						{
							UnityEngine.Object.Destroy(renderer);
						}
						base.gameObject.SetActive(false);
					}
					this._destroyed = true;
					return true;
				}
			}
			return false;
		}

		protected override void OnEnterPlay()
		{
			base.OnEnterPlay();
			// Restores a door that was saved open without changing the counter or playing the
			// event. The flag makes the next StartTurn skip its close check.
			if (this.IsOpen)
			{
				this.Open(this._navigatingActor.TacticalNav, true);
				this._deserialized = true;
			}
			this.CheckSupportsAndDestroy();
		}

		public override void OnSupportStructChanged()
		{
			this.CheckSupportsAndDestroy();
		}

		private void PlayDefEvent(bool open)
		{
			if (!this.SlidingDoorDef)
			{
				Debug.LogError("SlidingDoor: Missing SlidingDoorDef on " + this, this);
				return;
			}
			TacticalEventDef evt = open ? this.SlidingDoorDef.OpenEventDef : this.SlidingDoorDef.CloseEventDef;
			this.Eventus.PlayEventDirect(evt, new SimpleWorldEventContext(this, base.transform));
		}

		/// <summary>
		/// When deserialized is true, only the visual and collision state is applied. The counter,
		/// the stored actor and the event stay unchanged.
		/// </summary>
		public void Open(TacticalNavigationComponent navigatingActor, bool deserialized = false)
		{
			if (this.CheckSupportsAndDestroy())
			{
				return;
			}
			Debug.Log(string.Concat(new object[]
			{
				"Opening door '",
				base.name,
				"' time: ",
				Time.time,
				" times open: ",
				this._open
			}), this);
			foreach (ObstructFader obstructFader in base.GetComponentsInChildren<ObstructFader>())
			{
				obstructFader.Show(false);
			}
			foreach (Collider collider in base.GetComponentsInChildren<Collider>())
			{
				collider.enabled = false;
			}
			foreach (Renderer renderer in base.GetComponentsInChildren<Renderer>())
			{
				renderer.enabled = false;
			}
			if (!deserialized)
			{
				this._navigatingActor = navigatingActor.TacticalActor;
				this._open++;
				this.PlayDefEvent(true);
			}
		}

		public void Close()
		{
			if (this.CheckSupportsAndDestroy())
			{
				return;
			}
			Debug.Log(string.Concat(new object[]
			{
				"Closing door '",
				base.name,
				"' open sequencer: ",
				this._open
			}), this);
			foreach (Collider collider in base.GetComponentsInChildren<Collider>())
			{
				collider.enabled = true;
			}
			foreach (Renderer renderer in base.GetComponentsInChildren<Renderer>())
			{
				renderer.enabled = true;
			}
			// The counter is decremented rather than reset, so a door opened twice stays open
			// after a single Close.
			this._navigatingActor = null;
			this._open--;
			this.PlayDefEvent(false);
		}

		private bool GetAABB(out Vector3 center, out Vector3 min, out Vector3 max)
		{
			Bounds bounds;
			// Uses the bounds of all child renderers, inactive ones included. This fails once the
			// door is destroyed or when no bounds can be found.
			if (!this._destroyed && Boxify.GetBoundsOfRenderers(base.gameObject.GetComponentsInChildren<Renderer>(true), out bounds))
			{
				center = bounds.center;
				min = bounds.min;
				max = bounds.max;
				return true;
			}
			center = (min = (max = Vector3.zero));
			return false;
		}

		/// <summary>
		/// Closes when no actor is remembered or when either set of bounds is unavailable.
		/// </summary>
		private void CheckForActorAndClose()
		{
			if (!this.IsOpen)
			{
				return;
			}
			if (!this._navigatingActor)
			{
				this.Close();
				return;
			}
			Vector3 doorCentre;
			Vector3 doorMin;
			Vector3 doorMax;
			Vector3 actorCentre;
			Vector3 actorMin;
			Vector3 actorMax;
			if (this.GetAABB(out doorCentre, out doorMin, out doorMax) && this._navigatingActor.TacticalNav.GetAABB(out actorCentre, out actorMin, out actorMax))
			{
				// Checks per axis whether the actor's test box lies fully outside the door's
				// half-size scaled by 1.75. For a door half-size of (1,1.5,0.1), the scaled size
				// is (1.75,2.625,0.175). With actor extents of (0.4,1,0.4) and a centre offset of
				// (3,0,0), the x gap is 3-2.15=0.85. That is positive, so the door closes.
				Vector3 doorHalfSize = (doorMax - doorMin) / 2f * 1.75f;
				Vector3 doorsTestBoxExtents = TacticalNavigationComponent.GetDoorsTestBoxExtents(actorMin, actorMax);
				Vector3 centreOffset = doorCentre - actorCentre;
				Vector3 gap = new Vector3(Mathf.Abs(centreOffset.x), Mathf.Abs(centreOffset.y), Mathf.Abs(centreOffset.z)) - (doorHalfSize + doorsTestBoxExtents);
				if (gap.y > 0f || gap.x > 0f || gap.z > 0f)
				{
					this.Close();
					return;
				}
			}
			else
			{
				this.Close();
			}
		}

		/// <summary>
		/// Deactivated doors, such as stripped ones, are skipped entirely.
		/// </summary>
		public void StartTurn()
		{
			if (this._deserialized)
			{
				this._deserialized = false;
				return;
			}
			if (!base.gameObject.activeInHierarchy)
			{
				return;
			}
			this.CheckForActorAndClose();
			this.CheckSupportsAndDestroy();
		}

		/// <summary>
		/// Saved with the game so that OnEnterPlay can reopen the door after loading.
		/// </summary>
		[SerializeMember]
		private int _open;

		[SerializeMember]
		private TacticalActor _navigatingActor;

		private bool _deserialized;

		/// <summary>
		/// Not saved, so after loading it is recomputed by the support check in OnEnterPlay.
		/// </summary>
		private bool _destroyed;

		private EventusManager _eventus;
	}
}
