/*
 * Lets a tactical actor carry other actors as passengers. It keeps the passenger list and an
 * "empty" status that is present only while the vehicle holds nobody. It checks whether a position
 * is one of the vehicle's rotated, grid-snapped entry points with a clear line to the mount
 * socket. Entering play subscribes to level deaths and exiting play unsubscribes, so passengers
 * who die leave the list, and if the vehicle itself dies it kills its passengers when the def says
 * so. Mounted statuses on passengers link them back to this vehicle.
 */
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Levels;
using Base.Utils;
using Base.Utils.Maths;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Animations;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.Mist;
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities
{
	public class VehicleComponent : DefineableBehavior, IActorLifecycleListener
	{
		/// <summary>
		/// Cached mount socket; it stays null if the lookup fails, so the next access searches
		/// again.
		/// </summary>
		private Transform _mountSocket;
		/// <summary>
		/// Highest vertical gap allowed between a position and an entry point, e.g. 0.3 passes and
		/// 0.5 fails.
		/// </summary>
		private const float MaxElevationAtEntryPoint = 0.4f;

		public VehicleComponentDef VehicleComponentDef { get => this.Def<VehicleComponentDef>(); }

		public ActorComponent Actor { get; private set; }
		public TacticalActorBase TacticalActorBase { get => Actor as TacticalActorBase; }

		public readonly List<TacticalActorBase> Passengers = new List<TacticalActorBase>();

		public DefRepository Repo { get => Actor.Repo; }

		/// <summary>
		/// A capacity of 0 makes the vehicle always full.
		/// </summary>
		public bool IsFull { get => VehicleComponentDef.PassengerCapacity <= Passengers.Count; }

		/// <summary>
		/// The empty-status instance currently on the vehicle, or null when it is not applied.
		/// </summary>
		private TacStatus EmptyStatus { get => TacticalActorBase.Status.GetStatus<TacStatus>(VehicleComponentDef.EmptyStatus); }

		public Transform MountSocket
		{
			get
			{
				// The socket is searched through the addons manager when there is one, else
				// through the child transforms by name.
				if (_mountSocket == null)
				{
					if (TacticalActorBase.AddonsManager != null)
					{
						_mountSocket = TacticalActorBase.AddonsManager.FindTransform(VehicleComponentDef.MountSocket);
					}
					else
					{
						_mountSocket = UnityUtil.FindTransformInChildren(transform, VehicleComponentDef.MountSocket);
					}

					if (_mountSocket == null)
					{
						Debug.LogError("Can't find mount socket '" + VehicleComponentDef.MountSocket + "' in '" + name + "'", gameObject);
					}
				}

				return _mountSocket;
			}
		}

		public void OnActorInitialized(ActorComponent actor)
		{
			Actor = actor;
		}

		public void OnActorEnteredPlay(ActorComponent actor)
		{
			_losCheck.LayerMask = UnityLayers.Characters | UnityLayers.BlockingAll;
			// Subscribes to every death on the level, not only this vehicle's, so passenger deaths
			// are caught too.
			TacticalActorBase.TacticalLevel.ActorDeathEvent += OnActorDied;

			// Sets the empty status to match the initial passenger count.
			UpdateEmptyStatus();
		}

		public void OnActorExitedPlay(ActorComponent actor)
		{
			TacticalActorBase.TacticalLevel.ActorDeathEvent -= OnActorDied;
		}

		private void OnActorDied(DeathReport deathReport)
		{
			if (Actor == deathReport.Actor && VehicleComponentDef.KillPassengersOnDeath)
			{
				// Passengers is only shrunk here by RemovePassenger, so this loop moves on only as
				// each passenger's death comes back through OnActorDied.
				while (Passengers.Count > 0)
				{
					Passengers[0].Health.SetToMin();
				}
			}


			// Runs for every reported death; for actors that are not passengers it does nothing.
			RemovePassenger(deathReport.Actor);
		}

		private void UpdateEmptyStatus()
		{
			TacStatus status = EmptyStatus;
			// The status is applied only when the def names one, no passenger is aboard and it is
			// not already present; in every other case an applied status is removed.
			if (VehicleComponentDef.EmptyStatus != null && Passengers.Count == 0)
			{
				if (status == null)
				{
					TacticalActorBase.Status.ApplyStatus(VehicleComponentDef.EmptyStatus);
				}
				return;
			}
			else if (status != null)
			{
				TacticalActorBase.Status.UnapplyStatus(status);
			}
		}

		/// <summary>
		/// Neither capacity nor duplicates are checked here; CanEnter covers capacity.
		/// </summary>
		public void AddPassenger(TacticalActorBase passenger)
		{
			Passengers.Add(passenger);
			UpdateEmptyStatus();
		}

		public void RemovePassenger(TacticalActorBase passenger)
		{
			// Removing an actor that is not aboard leaves the status untouched.
			if (!Passengers.Remove(passenger))
			{
				return;
			}

			UpdateEmptyStatus();
		}

		public MountedStatus ApplyMountedStatus(TacticalActorBase passenger)
		{
			// A fresh status instance is made from the def per passenger and linked to this
			// vehicle before it is applied.
			MountedStatus statusDef = Repo.Instantiate<MountedStatus>(VehicleComponentDef.AppliedMountedStatus);
			statusDef.VehicleActorBase = TacticalActorBase;

			passenger.Status.ApplyStatus(statusDef);
			return statusDef;
		}

		public void UnapplyMountedStatus(TacticalActorBase passenger)
		{
			// Removes the first MountedStatus found on the passenger.
			MountedStatus status = passenger.Status.GetStatus<MountedStatus>();
			passenger.Status.UnapplyStatus(status);
		}

		/// <summary>
		/// Gets whether able to enter vehicle from specified position.
		/// </summary>
		/// <param name="fromPosition">The position to test from.</param>
		/// <param name="actor">Actor to enter.</param>
		/// <returns></returns>
		public bool CanEnter(Vector3 fromPosition, TacticalActor actor)
		{
			if (IsFull)
			{
				return false;
			}

			if (!IsAtEntryPoint(fromPosition))
			{
				return false;
			}

			// The vehicle and the moving actor are ignored so their own colliders do not block the
			// check.
			_losCheck.FilterPredicate = BaseMap.IgnoreActors(
				Actor,
				actor
			);

			// Line to face center
			_losCheck.SetLine(fromPosition + Vector3.up * 0.1f, MountSocket.position);

			return !_losCheck.Cast();
		}

		/// <summary>
		/// Gets whether able to exit vehicle position specified as parameter <paramref name="exitPosition"/>.
		/// </summary>
		/// <param name="exitPosition"></param>
		/// <param name="actor"></param>
		/// <returns></returns>
		public bool CanExit(Vector3 exitPosition, TacticalActor actor)
		{
			// Same check as CanEnter but without the capacity test, since the actor is already
			// counted aboard.
			if (!IsAtEntryPoint(exitPosition))
			{
				return false;
			}

			_losCheck.FilterPredicate = BaseMap.IgnoreActors(
				Actor,
				actor
			);

			// Line to face center
			_losCheck.SetLine(exitPosition + Vector3.up * 0.1f, MountSocket.position);

			return !_losCheck.Cast();
		}

		private bool IsAtEntryPoint(Vector3 position)
		{
			foreach (Vector3 entryPoint in VehicleComponentDef.EntryPoints)
			{
				// Entry points are local offsets, rotated by the vehicle's rotation and snapped to
				// the grid in XZ before comparing.
				Vector3 entryPos = Actor.Pos + Actor.Rot * entryPoint;
				entryPos = TacticalMap.SnapXZToGrid(entryPos);

				var actualPoint = new Vector2(position.x, position.z);
				var entryPos2d = new Vector2(entryPos.x, entryPos.z);
				// Horizontal match within 0.1, and vertical within MaxElevationAtEntryPoint.
				if (Utl.Equals(actualPoint, entryPos2d, 0.1f)
					&& Mathf.Abs(entryPos.y - position.y) <= MaxElevationAtEntryPoint)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// One cast object is shared by CanEnter and CanExit; each call resets its filter and line
		/// before casting.
		/// </summary>
		private PhysicsCast _losCheck = new PhysicsCast();
	}
}
