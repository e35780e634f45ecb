/*
 * Grants experience to soldiers in a facility's user slots and publishes the per-user amount as
 * output. On initialization it finds the facility's UseSoldiersFacilityComponent and listens to
 * its slot changes. Each change refreshes a local copy of the users and of the soldier in worker
 * slot 0, and initialization then computes output. TrainAssignedSoldiers works from that copy,
 * applies the worker bonus and faction buffs, and sends soldiers at max level back out through the
 * soldier component.
 */
using System.Collections.Generic;
using Base.Core;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Events.Eventus;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents
{
	[SerializeType]
	public class ExperienceFacilityComponent : GeoFacilityComponent
	{
		public ExperienceFacilityComponentDef Def
		{
			get
			{
				return base.GetDef<ExperienceFacilityComponentDef>();
			}
		}

		public UseSoldiersFacilityComponent UseSoldiersComponent { get; private set; }

		public int ExperienceOutput { get; private set; }

		public int SkillpointsOutput
		{
			get
			{
				return this.Def.SkillPointsPerDay;
			}
		}

		public ExperienceFacilityComponent(ExperienceFacilityComponentDef def) : base(def)
		{
		}

		private ExperienceFacilityComponent()
		{
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();
			// Without a soldier component no slot events arrive, so the user list stays empty and
			// training does nothing.
			this.UseSoldiersComponent = base.Context.Facility.GetComponent<UseSoldiersFacilityComponent>();
			if (this.UseSoldiersComponent != null)
			{
				this.UseSoldiersComponent.OnSoldierSlotChanged += this.SoldierSlotChanged;
			}
			this.UpdateOutput();
		}

		public void TrainAssignedSoldiers()
		{
			for (int i = 0; i < this._users.Count; i++)
			{
				GeoCharacter geoCharacter = this._users[i];
				// Example: ExperiencePerUser 10 and WorkerOutputMod 0.5 give RoundToInt(10 * 1.5)
				// = 15 when the bonus applies; the buffed result is then truncated by the int
				// cast.
				int experience = this.Def.ExperiencePerUser;
				GeoCharacter sergeant = this._sergeant;
				if (sergeant != null && sergeant.LevelProgression.Level < geoCharacter.LevelProgression.Level)
				{
					experience = Mathf.RoundToInt(experience * (1f + this.Def.WorkerOutputMod));
				}
				experience = (int)this.GetValueAfterAppliedModifiers((float)experience, 0f, 1f);
				geoCharacter.LevelProgression.AddExperience(experience);
				if (geoCharacter.LevelProgression.IsMaxLevel)
				{
					this._readyUsers.Add(geoCharacter);
				}
			}
			if (this._readyUsers.Count > 0)
			{
				foreach (GeoCharacter soldier in this._readyUsers)
				{
					this.UseSoldiersComponent.UnassignSoldier(soldier, UseSoldiersFacilityComponent.SlotChangeSource.Facility);
				}
			}
		}

		public override void UpdateOutput()
		{
			this.ExperienceOutput = (int)this.GetValueAfterAppliedModifiers((float)this.Def.ExperiencePerUser, 0f, 1f);
			base.UpdateOutput();
		}

		private void SoldierSlotChanged(UseSoldiersFacilityComponent component, UseSoldiersFacilityComponent.SoldierSlotChangedContext context)
		{
			// Rebuilds the cache from scratch on every slot change, so the order of users follows
			// GetActiveSoldiers.
			this._users.Clear();
			this._users.AddRange(this.UseSoldiersComponent.GetActiveSoldiers(UseSoldiersFacilityComponent.SlotType.User));
			this._sergeant = this.UseSoldiersComponent.GetSoldierAtSlot(UseSoldiersFacilityComponent.SlotType.Worker, 0);
		}

		private List<GeoCharacter> _users = new List<GeoCharacter>();

		private List<GeoCharacter> _readyUsers = new List<GeoCharacter>();

		private GeoCharacter _sergeant;
	}
}
