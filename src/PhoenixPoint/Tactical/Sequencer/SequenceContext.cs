using Base.Core;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.ActorDeployment;
using PhoenixPoint.Tactical.View;
using System.Collections.Generic;

namespace PhoenixPoint.Tactical.Sequencer
{
	/// <summary>
	/// Context for particular <see cref="SequencePlayer"/>
	/// containing useful references of the
	/// tactical mission.
	/// </summary>
	public class SequenceContext
	{
		/// <summary>
		/// Actors which were deployed by the controller.
		/// </summary>
		/// <remarks>
		/// Player controlled actors are *not* included here.
		/// Use the level controller for that purpose.
		/// </remarks>
		public Dictionary<TacticalDeployZone, List<TacticalActor>> DeployedActors
			= new Dictionary<TacticalDeployZone, List<TacticalActor>>();

		/// <summary>
		/// Reference on the currently loaded tactical mission.
		/// </summary>
		public TacticalLevelController Level;

		/// <summary>
		/// True tactical view.
		/// </summary>
		/// <remarks>
		/// The tactical view is not just the camera.
		/// It contains <see cref="SplineCameraController"/> and many other
		/// useful objects.
		/// </remarks>
		public TacticalView View;

		/// <summary>
		/// Reperesents voxel-based tactical map. It consists
		/// of two types of voxels: ground and wall.
		/// </summary>
		public TacticalMap Map;

		/// <summary>
		/// Provides access to <see cref="Base.Core.Timing"/>
		/// object instance.
		/// </summary>
		public Timing Timing => Level.Timing;

		/// <summary>
		/// Returns true if game is busy.
		/// </summary>
		/// <remarks>
		/// Specifically, camera is still animating its position
		/// or maps abilities are being updated. This is important so
		/// the game keeps up with all actions until the real state is applied.
		/// </remarks>
		public bool IsGameBusy => View.CameraDirector.Busy
			|| View.IsWaitingForActiveAbilitiesAndMapUpdate();

		/// <summary>
		/// Returns an actor associated with the
		/// given <paramref name="deployedActor"/>
		/// or null if nothing was found.
		/// </summary>
		public TacticalActor GetActor(DeployedActor deployedActor)
		{
			// Returns null for an unknown zone or an index past the actors recorded so far, for
			// example index 2 with two actors.
			if (DeployedActors.TryGetValue(deployedActor.Deployment, out List<TacticalActor> actors)
				&& deployedActor.ActorIndex < actors.Count)
			{
				return actors[deployedActor.ActorIndex];
			}
			return null;
		}
	}
}
