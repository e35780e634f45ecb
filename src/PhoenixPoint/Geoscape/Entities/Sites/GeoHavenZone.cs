/*
 * Serializable state of a haven zone, or of several identical zones counted together. Health is
 * the build or repair progress and is capped at the def's health times the count. AddProduction
 * adds progress and AddDamage removes it, and both move the zone through Building, Functioning,
 * Damaged and Repairing. OnStateChanged fires on every change, and OnZoneConstructed fires when
 * building first completes. Haven must be set before IsOperational or GetZoneArt is read.
 */
using System;
using Base.Entities.Statuses;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Sites
{
	[SerializeType]
	public class GeoHavenZone
	{
		public GeoHavenZone(GeoHavenZoneDef def, int count)
		{
			this.Def = def;
			this.Health.SetMin(0f, true);
			// For example, a def health of 50 with a count of 3 gives a max of 150, and the zone
			// starts empty and Building.
			this.Health.SetMax(def.Health * count, true);
			this._state = GeoHavenZoneState.Building;
			this.ZoneCount = count;
		}

		private GeoHavenZone()
		{
		}

		public GeoHaven Haven { get; set; }

		public int FoodModifier
		{
			get
			{
				return this.Def.ProvidesFood;
			}
		}

		public int DeploymentModifier
		{
			get
			{
				return this.Def.ProvidesDeploymentPoints;
			}
		}

		public int ProductionModifier
		{
			get
			{
				return this.Def.ProvidesProduction;
			}
		}

		public int BuildPriority
		{
			get
			{
				return this.Def.BuildPriority;
			}
		}

		public bool IsOperational
		{
			get
			{
				return this.State == GeoHavenZoneState.Functioning && (!this.Def.RequiresPower || this.Haven.ZonesStats.HasPower);
			}
		}

		public GeoHavenZoneState State
		{
			get
			{
				return this._state;
			}
			private set
			{
				// Setting the same state again raises nothing.
				if (this._state == value)
				{
					return;
				}
				this._state = value;
				GeoHavenZone.GeoHavenZoneEventHandler onStateChanged = this.OnStateChanged;
				if (onStateChanged == null)
				{
					return;
				}
				onStateChanged(this);
			}
		}

		public override string ToString()
		{
			if (this.ZoneCount > 1)
			{
				return string.Format("{0} x {1}", this.Def.name, this.ZoneCount);
			}
			return this.Def.name;
		}

		public int AddProduction(int production)
		{
			// The leftover is production minus the missing health. With max 100 and health 80,
			// production 30 returns 10. Production 10 gives -10, which is returned as 0 after
			// health reaches 90.
			int result = production - (int)((float)this.Health.Max - (float)this.Health);
			this.Health.AddRestrictedToMax(production);
			if ((float)this.Health == (float)this.Health.Max)
			{
				// Only a zone that was still Building raises OnZoneConstructed; a Repairing zone
				// that fills becomes Functioning without it.
				bool wasBuilding = this.State == GeoHavenZoneState.Building;
				this.State = GeoHavenZoneState.Functioning;
				if (wasBuilding)
				{
					GeoHavenZone.GeoHavenZoneEventHandler onZoneConstructed = this.OnZoneConstructed;
					if (onZoneConstructed != null)
					{
						onZoneConstructed(this);
					}
				}
			}
			else if (this.State == GeoHavenZoneState.Damaged)
			{
				this.State = GeoHavenZoneState.Repairing;
			}
			return Math.Max(0, result);
		}

		public void AddDamage(int damage)
		{
			// Damage is clamped to current health, so health cannot drop below zero. Only a
			// Functioning zone turns Damaged; Building and Repairing zones keep their state.
			damage = Math.Min(damage, this.Health.IntValue);
			this.Health.AddRestrictedToMax(-damage);
			if (this.State == GeoHavenZoneState.Functioning)
			{
				this.State = GeoHavenZoneState.Damaged;
			}
		}

		/// <summary>
		/// Brings current production to max and marks the zone as done while it is being built
		/// </summary>
		/// <param name="triggerZoneConstructed">Notify that zone was completed, for zone availability updates</param>
		public void CompleteProduction(bool triggerZoneConstructed = true)
		{
			if (this.State != GeoHavenZoneState.Building)
			{
				return;
			}
			this.Health.SetToMax();
			this.State = GeoHavenZoneState.Functioning;
			if (triggerZoneConstructed)
			{
				GeoHavenZone.GeoHavenZoneEventHandler onZoneConstructed = this.OnZoneConstructed;
				if (onZoneConstructed != null)
				{
					onZoneConstructed(this);
				}
			}
		}

		public Sprite GetZoneArt()
		{
			// Each owner faction reads a different icon slot of the same ViewElementDef, and any
			// other owner gets null.
			if (this.Haven.Site.Owner == this.Haven.Site.GeoLevel.AnuFaction)
			{
				return this.Def.ViewElementDef.LargeIcon;
			}
			if (this.Haven.Site.Owner == this.Haven.Site.GeoLevel.NewJerichoFaction)
			{
				return this.Def.ViewElementDef.DeselectIcon;
			}
			if (this.Haven.Site.Owner == this.Haven.Site.GeoLevel.SynedrionFaction)
			{
				return this.Def.ViewElementDef.InventoryIcon;
			}
			if (this.Haven.Site.Owner == this.Haven.Site.GeoLevel.NeutralFaction)
			{
				return this.Def.ViewElementDef.RosterIcon;
			}
			return null;
		}

		public event GeoHavenZone.GeoHavenZoneEventHandler OnStateChanged;

		public event GeoHavenZone.GeoHavenZoneEventHandler OnZoneConstructed;


		[SerializeMember]
		public readonly GeoHavenZoneDef Def;

		[SerializeMember]
		public readonly int ZoneCount;

		[SerializeMember]
		private GeoHavenZoneState _state;

		[SerializeMember]
		public readonly StatusStat Health = new StatusStat();

		public delegate void GeoHavenZoneEventHandler(GeoHavenZone zone);
	}
}
