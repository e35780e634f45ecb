using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Tactical.Entities.ActorsInstance;

namespace PhoenixPoint.Tactical.Entities
{
	/// <summary>
	/// Dummy base class for multi force targetable actor locks.
	/// </summary>
	public class MultiForceDummyTargetableLock : IMultiForceTargetableLock
	{
		/// <summary>
		/// One activation lock per accepted actor; each keeps its dummy active until Dispose
		/// releases it.
		/// </summary>
		private readonly List<TargetDummyActivationLock> _activationLocks = new List<TargetDummyActivationLock>();

		/// <summary>
		/// Creates an empty actor lock.
		/// </summary>
		public MultiForceDummyTargetableLock()
		{
		}

		/// <summary>
		/// Creates an actor lock for all the given actors.
		/// </summary>
		/// <param name="actors"></param>
		public MultiForceDummyTargetableLock(IEnumerable<TacticalActor> actors)
		{
			Add(actors);
		}

		/// <summary>
		/// Adds all the given actors.
		/// </summary>
		/// <param name="actors"></param>
		public void Add(IEnumerable<TacticalActor> actors)
		{
			foreach (var actor in actors)
			{
				// Activate dummy if actor is valid.
				if (actor.Interactable && actor.InPlay)
				{
					// The lock is taken before the active check, so an already active dummy is
					// still held by this lock.
					_activationLocks.Add(actor.TargetDummy.GetActivationLock());
					if (!actor.TargetDummy.IsActive)
					{
						if (actor.IsDead)
						{
							// Dead actors are posed from their current pose rather than idle, so
							// the dummy matches the body.
							actor.TargetDummy.PlaceForCurrentPose();
						}
						else
						{
							// We can assume the actor was hidden, else it would be already active.
							// In the interest of consistency and simplicity of data flow the pose of hidden actors
							// will be assumed to remain unchanged while they were hidden.
							// We will adjust them to their original position only.
							actor.TargetDummy.PlaceForIdle(actor.Pos);
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds all the given actors.
		/// </summary>
		/// <param name="actors"></param>
		public void Add(IEnumerable<TacticalActorBase> actors)
		{
			// Actors that are not TacticalActor are skipped, as only those carry a target dummy
			// here.
			Add(actors.OfType<TacticalActor>());
		}

		/// <summary>
		/// Disposes all locks.
		/// </summary>
		public void Dispose()
		{
			// Disposing releases every lock, and clearing makes a second Dispose call do nothing.
			foreach (var lockToDispose in _activationLocks)
			{
				lockToDispose.Dispose();
			}
			_activationLocks.Clear();
		}
	}
}
