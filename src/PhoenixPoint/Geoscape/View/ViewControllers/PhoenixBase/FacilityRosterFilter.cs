/*
 * Acts as a clickable sort-direction toggle. Each click flips Descending, which starts as true.
 * The new direction is reported first to the serialized UnityEvent Filter and then to the
 * OnFilterClick C# event, which also receives this component.
 */
using System;

namespace PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase
{
	public class FacilityRosterFilter : UnityEngine.MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler, UnityEngine.EventSystems.IEventSystemHandler
	{
		public void DoFilter()
		{
			// Because Descending starts true, the first click after creation reports false.
			this.Descending = !this.Descending;
			FacilityRosterFilter.FacilityRosterFilterEvent filter = this.Filter;
			if (filter != null)
			{
				filter.Invoke(this.Descending);
			}
			FacilityRosterFilter.FilterHandler onFilterClick = this.OnFilterClick;
			if (onFilterClick == null)
			{
				return;
			}
			onFilterClick(this, this.Descending);
		}

		/// <summary>
		/// Sets the direction without toggling and notifies both listeners, even when the value is
		/// unchanged.
		/// </summary>
		public void DoFilter(bool descending)
		{
			this.Descending = descending;
			FacilityRosterFilter.FacilityRosterFilterEvent filter = this.Filter;
			if (filter != null)
			{
				filter.Invoke(this.Descending);
			}
			FacilityRosterFilter.FilterHandler onFilterClick = this.OnFilterClick;
			if (onFilterClick == null)
			{
				return;
			}
			onFilterClick(this, this.Descending);
		}

		public event FacilityRosterFilter.FilterHandler OnFilterClick;

		public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
		{
			this.DoFilter();
		}

		public bool Descending { get; private set; } = true;

		[UnityEngine.SerializeField]
		public FacilityRosterFilter.FacilityRosterFilterEvent Filter;

		/// <summary>
		/// Passes the filter that fired, so one handler can serve several filter columns.
		/// </summary>
		public delegate void FilterHandler(FacilityRosterFilter filter, bool descending);

		[System.Serializable]
		public class FacilityRosterFilterEvent : UnityEngine.Events.UnityEvent<bool>
		{
			public bool Descending;
		}
	}
}
