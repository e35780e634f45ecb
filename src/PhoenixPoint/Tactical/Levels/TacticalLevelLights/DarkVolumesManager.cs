/*
 * Spawns darkness volumes over marked map parcels once the level finishes loading. Each volume is
 * removed as soon as a viewer-faction actor stands inside it or has a clear line to it. Revealed
 * positions are kept per map plot definition name in a serialized dictionary, and any parcel whose
 * centre is already listed gets no new volume. The load handler subscribes to actor move and
 * enter-play events, then runs a first reveal for every actor already on the map. That first
 * reveal hides volumes at once; later reveals fade them out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Levels;
using Base.Serialization.General;
using PhoenixPoint.Common.Levels.MapGeneration;
using PhoenixPoint.Common.View;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PhoenixPoint.Tactical.Levels.TacticalLevelLights
{
    [SerializeType]
    public class DarkVolumesManager : MonoBehaviour, Base.Levels.ILevelStateListener
	{
		/// <summary>
		/// Live, unrevealed volume colliders. This list is not serialized: it is rebuilt on load
		/// and shrinks as volumes are revealed.
		/// </summary>
		private List<Collider> _volumes = new List<Collider>();

		/// <summary>
		/// Keyed by MapPlotDef.name. Stored positions are compared by exact Vector3 equality
		/// against centres computed freshly on load.
		/// </summary>
		[SerializeMember]
		private Dictionary<string, List<Vector3>> _revealedPositions = new Dictionary<string, List<Vector3>>();

		public GameObject DarkVolumePrefab;

		private TacticalLevelController _tacLevel;

		private MapPlot _plot;

		public int LevelListenerPriority => 10;

		/// <summary>
		/// Registers with the Level on the same GameObject; nothing else happens until that level
		/// reports the Loading-to-Loaded transition.
		/// </summary>
		private void Awake()
		{
			this.GetComponent<Base.Levels.Level>().AddLevelStateListener(this);
		}

		public void OnLevelStateChanged(Base.Levels.Level level, Base.Levels.Level.State prevState, Base.Levels.Level.State newState)
		{
			// Only the Loading-to-Loaded change sets up volumes; every other state change is
			// ignored.
			if (newState != Base.Levels.Level.State.Loaded || prevState != Base.Levels.Level.State.Loading)
			{
				return;
			}
			_tacLevel = GetComponent<TacticalLevelController>();
			_plot = MapPlot.FindInScene();
			// Without a map plot, no volumes are spawned and no actor events are hooked.
			if (_plot == null)
			{
				return;
			}
			if (!_revealedPositions.ContainsKey(_plot.MapPlotDef.name))
			{
				_revealedPositions[_plot.MapPlotDef.name] = new List<Vector3>();
			}
			DarkVolumeParcelPos[] parcelPositions = FindObjectsOfType<DarkVolumeParcelPos>();
			// Instances are sized and placed on their parcel only when the prefab's darkness type
			// is DarkVolume; otherwise they keep the prefab's own transform.
			bool scaleToParcel = DarkVolumePrefab.GetComponent<DarknessComponent>().DarknessObjectType == DarknessObjectType.DarkVolume;
			foreach (DarkVolumeParcelPos darkVolumeParcelPos in parcelPositions)
			{
				MapParcelPositionComponent parcelComponent = darkVolumeParcelPos.gameObject.GetComponent<MapParcelPositionComponent>();
				Vector3 position = parcelComponent.ParcelPosition.Position;
				// The centre is raised by half the plot's DarkVolumesHeight, so height 6 on a
				// parcel at y 0 gives a centre at y 3.
				Vector3 volumeCentre = new Vector3(position.x, position.y + _plot.MapPlotDef.DarkVolumesHeight / 2f, position.z);
				if (!_revealedPositions[_plot.MapPlotDef.name].Contains(volumeCentre))
				{
					GameObject volume = UnityEngine.Object.Instantiate(DarkVolumePrefab);
					if (scaleToParcel)
					{
						Vector3 size = parcelComponent.ParcelPosition.GetBounds().size;
						volume.transform.localScale = new Vector3(size.x, _plot.MapPlotDef.DarkVolumesHeight, size.z);
						volume.transform.position = volumeCentre;
					}
					// These collider bounds drive every later reveal test.
					_volumes.Add(volume.GetComponent<Collider>());
				}
			}
			// Events are hooked only when at least one parcel marker exists. The initial pass
			// reuses the same handler that newly entering actors trigger.
			if (parcelPositions.Length != 0)
			{
				_tacLevel.ActorMovedInNewTileEvent += PlayerControlledActorMoved;
				_tacLevel.ActorEnteredPlayEvent += OnActorEnteredPlay;
				TacticalActorBase[] actors = _tacLevel.Map.GetActors<TacticalActorBase>().ToArray();
				foreach (TacticalActorBase actor in actors)
				{
					OnActorEnteredPlay(actor);
				}
			}
		}

		private void OnActorEnteredPlay(TacticalActorBase actor)
		{
			this.RevealVolumes(actor, initialReveal: true);
		}

		private void PlayerControlledActorMoved(TacticalActorBase actor, Vector3 oldTilePos, Vector3 newTilePos)
		{
			this.RevealVolumes(actor, initialReveal: false);
		}

		private void RevealVolumes(TacticalActorBase actor, bool initialReveal)
		{
			// Only actors of the viewer faction that have a perception component can reveal
			// volumes.
			if (!actor.IsFromViewerFaction || actor.TacticalPerceptionBase == null)
			{
				return;
			}
			Vector3 actorCastPos = actor.TacticalPerceptionBase.VisionPoint;
			// r is compared against l, so the list is ordered farthest-first by squared distance
			// from the actor's vision point.
			_volumes.Sort((Collider l, Collider r) => (r.bounds.center - actorCastPos).sqrMagnitude.CompareTo((l.bounds.center - actorCastPos).sqrMagnitude));
			int volumeIndex = 0;
			while (volumeIndex < _volumes.Count)
			{
				Collider collider = _volumes[volumeIndex];
				// An actor inside the bounds reveals the volume without a line check.
				bool revealed = collider.bounds.Contains(actorCastPos);
				if (!revealed)
				{
					// Aims a quarter of the box height above its centre. The ray finds where it
					// enters the box, and scaling by 0.999 stops the visibility line just short of
					// that entry point.
					Vector3 aimDir = (collider.bounds.center + new Vector3(0f, collider.bounds.extents.y * 0.5f, 0f) - actorCastPos).normalized;
					collider.bounds.IntersectRay(new Ray(actorCastPos, aimDir), out var distance);
					Vector3 aimPoint = actorCastPos + aimDir * distance * 0.999f;
					revealed = TacticalFactionVision.CheckVisibleLine(actor, actorCastPos, aimPoint);
				}
				// After RemoveAt the next volume slides into the same index, so the index only
				// advances when nothing was removed.
				if (revealed)
				{
					// An initial reveal deactivates the object outright. A later reveal disables
					// the collider at once and runs the fade coroutine on the level timing.
					if (initialReveal)
					{
						collider.gameObject.SetActive(value: false);
					}
					else
					{
						collider.enabled = false;
						_tacLevel.Timing.Start(collider.gameObject.GetComponent<DarknessComponent>().FadeOutCrt());
					}
					_volumes.RemoveAt(volumeIndex);
					// Records the position so a restored level skips this volume.
					_revealedPositions[_plot.MapPlotDef.name].Add(collider.gameObject.transform.position);
				}
				else
				{
					volumeIndex++;
				}
			}
		}

		/// <summary>
		/// Deserialization returns the component already present in the active scene instead of
		/// creating a new one.
		/// </summary>
		[SerializeCustomCreate]
		public static DarkVolumesManager CreateDarkVolumesManager(SerializedObjectData serObj)
		{
			return GameUtl.LevelComponentOf<DarkVolumesManager>(SceneManager.GetActiveScene());
		}
	}
}
