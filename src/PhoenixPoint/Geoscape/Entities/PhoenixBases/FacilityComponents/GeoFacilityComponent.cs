using Base.Core;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Levels;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;

namespace PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents
{
	/// <summary>
	/// Facility components allow for <see cref="T:PhoenixPoint.Geoscape.Entities.PhoenixBases.GeoPhoenixFacility" /> to have additional unique features. Most common components include
	/// <see cref="T:PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents.UseSoldiersFacilityComponent" /> which allow assigning soldiers to a given work, <see cref="T:PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents.ItemStorageFacilityComponent" />
	/// that allows for putting items inside and extract them back... and so on.
	/// </summary>
	[SerializeType]
	public abstract class GeoFacilityComponent
	{
		/// <summary>
		/// Current def this component uses.
		/// </summary>
		public GeoFacilityComponentDef ComponentDef
		{
			get
			{
				return this.GeoFacilityComponentDef;
			}
		}

		/// <summary>
		/// Context this component is for. Created during component initialization.
		/// </summary>
		public GeoFacilityComponentContext Context { get; private set; }

		/// <summary>
		/// <see cref="T:PhoenixPoint.Geoscape.Entities.PhoenixBases.GeoPhoenixFacility" /> to which this component has been assigned.
		/// </summary>
		public GeoPhoenixFacility Facility
		{
			get
			{
				// Returns null until Initialize has set the context.
				GeoFacilityComponentContext context = this.Context;
				if (context == null)
				{
					return null;
				}
				return context.Facility;
			}
		}

		public event GeoFacilityComponent.FacilityComponentEventHandler OnOutputChanged;

		protected TDef GetDef<TDef>() where TDef : GeoFacilityComponentDef
		{
			// Returns null when the def is not of the requested type.
			return this.GeoFacilityComponentDef as TDef;
		}

		public GeoFacilityComponent(GeoFacilityComponentDef def)
		{
			this.GeoFacilityComponentDef = def;
		}

		protected GeoFacilityComponent()
		{
		}

		/// <summary>
		/// The context is set before OnInitialized runs, so overrides can read Facility.
		/// </summary>
		public void Initialize(GeoFacilityComponentContext context)
		{
			this.Context = context;
			this.OnInitialized();
		}

		/// <summary>
		/// Called when component is removed and destroyed.
		/// </summary>
		public virtual void Uninitialize()
		{
		}

		/// <summary>
		/// Should be overriden to add component initialization functionality.
		/// </summary>
		protected virtual void OnInitialized()
		{
		}

		/// <summary>
		/// Recalculates the component's output and notifies listeners.
		/// </summary>
		public virtual void UpdateOutput()
		{
			GeoFacilityComponent.FacilityComponentEventHandler onOutputChanged = this.OnOutputChanged;
			if (onOutputChanged == null)
			{
				return;
			}
			onOutputChanged(this);
		}

		/// <summary>
		/// Without a Phoenix faction owner, the base value is returned unmodified. Initialize must
		/// have run first, because Facility is null before it.
		/// </summary>
		protected virtual float GetValueAfterAppliedModifiers(float baseValue, float addedValue = 0f, float multipliers = 1f)
		{
			GeoPhoenixFaction geoPhoenixFaction = this.Facility.PxBase.Site.Owner as GeoPhoenixFaction;
			if (geoPhoenixFaction == null)
			{
				return baseValue;
			}
			return geoPhoenixFaction.FacilityBuffs.GetValue(this.Facility.Def, this.ComponentDef, baseValue, addedValue, multipliers);
		}

		[SerializeMember]
		protected readonly GeoFacilityComponentDef GeoFacilityComponentDef;

		public delegate void FacilityComponentEventHandler(GeoFacilityComponent component);
	}
}
