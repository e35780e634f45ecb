/*
 * An exit zone actor on the tactical map: a trigger box that reports whether an actor of its own
 * mission participant may evacuate while none of its deployment locks is locked. Initialize
 * gathers the ITacticalDeploymentLock components on the same object and subscribes RefreshVisuals
 * to their LockChanged. It also copies the participant from the def, makes the box a trigger and
 * hides existing child visuals. When play starts, only zones belonging to the viewing faction's
 * participant build their visuals, which are then shown or hidden as the lock state changes.
 */
using System;
using System.IO;
using System.Linq;
using Base;
using Base.Defs;
using Base.Entities;
using Base.Levels;
using Base.Serialization.General;
using Base.UI;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels.ActorDeployment;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.ActorDeployment
{
	[SerializeType(InheritCustomCreateFrom = typeof(ActorComponent))]
	[RequireComponent(typeof(BoxCollider))]
	public class TacticalExitZone : TacticalActorBase
	{
		/// <summary>
		/// With no lock components, Any returns false, so the result depends on the participant
		/// match alone.
		/// </summary>
		public bool CanEvacuateActor(TacticalActor actor)
		{
			return !this.IsLocked() && actor.MissionParticipant == this.MissionParticipant;
		}

		public TacticalExitZone()
		{
		}

		public TacticalExitZoneDef TacticalExitZoneDef
		{
			get
			{
				return this.Def<TacticalExitZoneDef>();
			}
		}

		public BoxCollider BoxCollider { get; private set; }

		public ITacticalDeploymentLock[] DeploymentLocks { get; private set; }

		/// <summary>
		/// Enables or disables every Renderer and Light under this object and plays or pauses
		/// particle systems, including their children.
		/// </summary>
		private void ActivateVisuals(bool activate)
		{
			foreach (Component component in base.GetComponentsInChildren<Component>())
			{
				if (component is Renderer)
				{
					(component as Renderer).enabled = activate;
				}
				if (component is Light)
				{
					(component as Light).enabled = activate;
				}
				if (component is ParticleSystem)
				{
					if (activate)
					{
						(component as ParticleSystem).Play(true);
					}
					else
					{
						(component as ParticleSystem).Pause(true);
					}
				}
			}
		}

		/// <summary>
		/// Reads DeploymentLocks, which Initialize fills, so it must not be called before
		/// Initialize.
		/// </summary>
		public bool IsLocked()
		{
			return this.DeploymentLocks.Any((ITacticalDeploymentLock l) => l.IsLocked());
		}

		/// <summary>
		/// Does nothing until CreateVisuals has run, which happens only for the viewer's own
		/// participant, so lock events on other zones change nothing.
		/// </summary>
		private void RefreshVisuals()
		{
			if (this._visualsRoot)
			{
				this._visualsRoot.gameObject.SetActive(!this.IsLocked());
			}
		}

		public override void Initialize()
		{
			base.Initialize();
			this.DeploymentLocks = base.GetComponents<ITacticalDeploymentLock>();
			// Each lock notifies this zone, so unlocking toggles the visuals root without polling.
			Global.ForEach<ITacticalDeploymentLock>(this.DeploymentLocks, delegate(ITacticalDeploymentLock l)
			{
				l.LockChanged += this.RefreshVisuals;
			});
			this.MissionParticipant = this.TacticalExitZoneDef.MissionParticipant;
			this.BoxCollider = base.GetComponent<BoxCollider>();
			// Trigger colliders report overlaps but do not block movement through the zone.
			this.BoxCollider.isTrigger = true;
			// Hides visuals already placed under the zone. CreateVisuals later adds a separate
			// root that RefreshVisuals toggles as a whole.
			this.ActivateVisuals(false);
		}

		protected override void OnEnterPlay()
		{
			base.OnEnterPlay();
			// Resolves the participant kind the viewing faction plays in this mission, and zones
			// for other participants get no visuals.
			TacMissionParticipant missionParticipant = base.TacticalLevel.TacMission.GetMissionFactionData(base.TacticalLevel.View.ViewerFaction.TacticalFactionDef).ParticipantKind;
			if (this.MissionParticipant == missionParticipant)
			{
				this.CreateVisuals();
				this.RefreshVisuals();
			}
		}

		private void CreateVisuals()
		{
			this._visualsRoot = new GameObject().transform;
			this._visualsRoot.SetParent(base.transform);
			this._visualsRoot.ResetTransform();
			// Resets the collider to a unit box at the origin, so the zone's world size comes from
			// the transform scale alone, e.g. scale (4, 2, 6) gives a 4 by 2 by 6 zone.
			this.BoxCollider.size = new Vector3(1f, 1f, 1f);
			this.BoxCollider.center = Vector3.zero;
			// Casts for floors from a point one box height, times vertical scale, above the centre
			// and keeps the first result.
			CastResult castResult = Map.CastAllFloorsAt(base.transform.position + this.BoxCollider.center + this.BoxCollider.size.y * base.transform.localScale.y * Vector3.up, UnityLayers.FloorAllMask, null, 0.3f).FirstOrDefault<CastResult>();
			// A miss, or a floor outside the box, is only logged, and the visuals are still placed
			// at the cast point.
			if (!castResult.HitIsValid || !this.BoxCollider.bounds.Contains(castResult.Point))
			{
				Debug.LogError(base.name + " did not find any floor inside it!!! It is probably in the air! Call the Level design police!!!", this);
			}
			Vector3 point = castResult.Point;
			GameObject boundsVisual = UnityEngine.Object.Instantiate<GameObject>(this.TacticalExitZoneDef.ExitZoneBounds, this._visualsRoot);
			boundsVisual.transform.localScale = new Vector3(1f, 1f, 1f);
			boundsVisual.transform.position = point;
			// The def's offset is added in the visuals root's local space after the world
			// placement.
			boundsVisual.transform.localPosition += this.TacticalExitZoneDef.VisualsOffset;
			GameObject icon = UnityEngine.Object.Instantiate<GameObject>(this.TacticalExitZoneDef.ExitZoneIcon, this._visualsRoot);
			icon.transform.position = point;
			icon.transform.localPosition += this.TacticalExitZoneDef.VisualsOffset;
			Vector3 iconScale = new Vector3(1f, 1f, 1f);
			// Squashes the icon along the longer horizontal axis to cancel non-uniform parent
			// scale: with scale x = 2 and z = 4, the icon gets z scale 0.5, giving a world
			// footprint of 2 by 2.
			if (base.transform.localScale.x < base.transform.localScale.z)
			{
				iconScale = new Vector3(1f, 1f, base.transform.localScale.x / base.transform.localScale.z);
			}
			else
			{
				iconScale = new Vector3(base.transform.localScale.z / base.transform.localScale.x, 1f, 1f);
			}
			icon.transform.localScale = iconScale;
			// One marker sits at the midpoint of each side of the unit box, at plus or minus 0.5
			// on x and z.
			Vector3[] edgeOffsets = new Vector3[]
			{
				new Vector3(-this.BoxCollider.size.x / 2f, 0f, 0f),
				new Vector3(this.BoxCollider.size.x / 2f, 0f, 0f),
				new Vector3(0f, 0f, -this.BoxCollider.size.z / 2f),
				new Vector3(0f, 0f, this.BoxCollider.size.z / 2f)
			};
			Vector3 centre = Vector3.zero;
			foreach (Vector3 edgeOffset in edgeOffsets)
			{
				GameObject marker = UnityEngine.Object.Instantiate<GameObject>(this.TacticalExitZoneDef.ExitZoneMarkers, this._visualsRoot);
				marker.transform.position = point;
				marker.transform.localPosition += this.TacticalExitZoneDef.VisualsOffset + edgeOffset;
				// Each marker faces the centre. Rotating iconScale by that rotation and taking
				// absolute values swaps the x and z compensation for markers turned 90 degrees.
				Quaternion localRotation = Quaternion.LookRotation(centre - edgeOffset);
				marker.transform.localRotation = localRotation;
				Vector3 markerScale = localRotation * iconScale;
				markerScale = new Vector3(Mathf.Abs(markerScale.x), Mathf.Abs(markerScale.y), Mathf.Abs(markerScale.z));
				marker.transform.localScale = markerScale;
			}
		}

		public override void WriteDebugInfo(TextWriter writer, string prefix)
		{
			base.WriteDebugInfo(writer, prefix);
			if (this.IsLocked())
			{
				// Prints how many locks are currently locked.
				writer.WriteLine(prefix + "  Locked: " + this.DeploymentLocks.Count((ITacticalDeploymentLock l) => l.IsLocked()));
			}
		}

		private Transform _visualsRoot;
	}
}
