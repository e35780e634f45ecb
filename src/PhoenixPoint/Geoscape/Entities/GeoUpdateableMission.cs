/*
 * Base for geoscape missions driven by a Timing loop. StartUpdating asks the subclass for its
 * first NextUpdate and schedules Update, which runs OnUpdateMission and then raises
 * OnMissionUpdated, so listeners see the state after each step. The pending NextUpdate is saved
 * through SerializedNextUpdate. After a load, ResumeUpdating reschedules from that saved value
 * instead of calling OnStartMissionUpdate again. EndUpdating stops the schedule and calls
 * OnEndMissionUpdate, while TriggerMissionEnd marks the mission completed and raises
 * OnUpdateableMissionEnded.
 */
using System;
using Base.Core;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Levels.Missions;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities
{
	[SerializeType]
	public abstract class GeoUpdateableMission : GeoMission
	{
		private IUpdateable _missionUpdateable;

		/// <summary>
		/// Value read back from a save; only ResumeUpdating consumes it.
		/// </summary>
		private NextUpdate _storedNextUpdate;

		[SerializeMember]
		public readonly PPFactionDef AttackerFaction;

		public event Action<GeoUpdateableMission> OnMissionUpdated;

		public event Action<GeoUpdateableMission> OnUpdateableMissionEnded;

		public abstract float MissionProgress { get; }

		[SerializeMember]
		private NextUpdate SerializedNextUpdate
		{
			get
			{
				// Before StartUpdating or ResumeUpdating has run there is no schedule, so Never is
				// saved.
				return _missionUpdateable?.NextUpdate ?? NextUpdate.Never;
			}
			set
			{
				_storedNextUpdate = value;
			}
		}

		protected GeoUpdateableMission(TacMissionTypeDef typeDef, GeoSite site, PPFactionDef attacker, GeoSquad squad = null)
			: base(typeDef, site, squad)
		{
			AttackerFaction = attacker;
		}

		public void StartUpdating(Timing timing)
		{
			NextUpdate next = OnStartMissionUpdate();
			_missionUpdateable = timing.Start(Update, next);
		}

		public void ResumeUpdating(Timing timing)
		{
			// A saved Never means no schedule was live at save time; after logging, the mission is
			// still restarted on the next frame rather than left idle.
			if (_storedNextUpdate == NextUpdate.Never)
			{
				Debug.LogError($"Trying to resume {"GeoUpdateableMission"} with NextUpdate {_storedNextUpdate}");
				_missionUpdateable = timing.Start(Update, NextUpdate.NextFrame);
			}
			else
			{
				_missionUpdateable = timing.Start(Update, _storedNextUpdate);
			}
		}

		public void EndUpdating()
		{
			// A mission that was never started skips OnEndMissionUpdate entirely.
			if (_missionUpdateable != null)
			{
				_missionUpdateable.Stop();
				OnEndMissionUpdate();
			}
		}

		protected abstract NextUpdate OnStartMissionUpdate();

		protected abstract void OnEndMissionUpdate();

		protected abstract NextUpdate OnUpdateMission(Timing timing);

		private NextUpdate Update(Timing timing)
		{
			NextUpdate result = OnUpdateMission(timing);
			this.OnMissionUpdated?.Invoke(this);
			return result;
		}

		protected void TriggerMissionEnd()
		{
			base.IsCompleted = true;
			this.OnUpdateableMissionEnded?.Invoke(this);
		}
	}
}
