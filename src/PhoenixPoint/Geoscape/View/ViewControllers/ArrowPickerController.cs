/*
 * Cycles an index through a fixed number of options with previous and next arrows, and the central
 * button also advances. Each new index is reported through the single callback given to Init. Init
 * must run before use; Deinit drops the callback but leaves the button subscriptions in place.
 */
using System;
using Base.UI;
using PhoenixPoint.Common.View.ViewControllers;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewControllers
{
	public class ArrowPickerController : MonoBehaviour
	{
		public I2.Loc.Localize Title;

		public I2.Loc.Localize CurrentItem;

		public PhoenixGeneralButton PreviousArrow;

		public PhoenixGeneralButton NextArrow;

		public PhoenixGeneralButton CentralButton;

		private int _possibleValues = -1;

		public int CurrentIndex { get; private set; } = -1;

		public event Action<int> OnValueChanged;

		private bool _enabled = true;

		public void Init(int possibleValues, int currentValue, Action<int> onValueChanged)
		{
			_possibleValues = possibleValues;
			CurrentIndex = currentValue;
			OnValueChanged = onValueChanged;
			// Each handler is removed before it is added, so calling Init again does not stack
			// duplicate subscriptions.
			PreviousArrow.PointerClicked -= PreviousOption;
			PreviousArrow.PointerClicked += PreviousOption;
			NextArrow.PointerClicked -= NextOption;
			NextArrow.PointerClicked += NextOption;
			CentralButton.PointerClicked -= NextOption;
			CentralButton.PointerClicked += NextOption;
			SetEnabled(enabled: true);
		}

		public void SetEnabled(bool enabled, LocalizedTextBind notAvailableText = null)
		{
			_enabled = enabled;
			base.gameObject.SetActive(value: true);
			PreviousArrow.SetEnabled(enabled);
			NextArrow.SetEnabled(enabled);
			CentralButton.SetEnabled(enabled);
		}

		public void PreviousOption()
		{
			if (_enabled)
			{
				// Wraps below zero to the last option: with 3 options, index 0 becomes 2.
				CurrentIndex = CurrentIndex - 1;
				if (CurrentIndex < 0)
				{
					CurrentIndex = _possibleValues - 1;
				}
				OnNewValue();
			}
		}

		public void NextOption()
		{
			if (_enabled)
			{
				CurrentIndex = CurrentIndex + 1;
				if (CurrentIndex >= _possibleValues)
				{
					CurrentIndex = 0;
				}
				OnNewValue();
			}
		}

		public void Randomize()
		{
			if (_enabled)
			{
				// The int overload excludes its upper bound, so the result lies between 0 and
				// _possibleValues - 1.
				CurrentIndex = UnityEngine.Random.Range(0, _possibleValues);
				OnNewValue();
			}
		}

		public void Deinit()
		{
			this.OnValueChanged = null;
		}

		private void OnNewValue()
		{
			this.OnValueChanged?.Invoke(CurrentIndex);
		}
	}
}
