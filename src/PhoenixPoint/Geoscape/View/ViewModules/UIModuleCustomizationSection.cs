/*
 * A selector lets the player step through a list of customization tags using two arrows and a
 * central button. It shows the chosen tag's label or number and, for colour tags, a colour swatch,
 * then reports each change through a callback. Init must run before anything else, because it
 * stores the list, finds the starting index and wires the buttons. A section can be chained to a
 * Supersection so that wrapping past either end of this list also steps the parent once, like a
 * carry digit. The number shown then counts across both levels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.UI;
using I2.Loc;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.View.ViewControllers;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
	public class UIModuleCustomizationSection : MonoBehaviour
	{
		public event Action<CustomizationTagDef> OnValueChanged;

		public void Init(IEnumerable<CustomizationTagDef> possibleValues, CustomizationTagDef currentTag, Action<CustomizationTagDef> onValueChanged)
		{
			// The title term is translated and then formatted with an empty string, so a {0}
			// placeholder in it is removed rather than shown.
			string translation = LocalizationManager.GetTranslation(this.Title.Term, true, 0, true, false, null, null);
			translation = string.Format(translation, "");
			this.Title.GetComponent<Text>().text = translation;
			if (this._customization == null)
			{
				// The customization def is fetched only once and then kept; DisplayState uses it
				// only to match a colour tag to its palette colour.
				this._customization = GameUtl.GameComponent<SharedData>().SharedGameTags.HumanCustomization;
			}
			this._possibleValues = possibleValues.ToList<CustomizationTagDef>();
			this.CurrentTagDef = currentTag;
			// If currentTag is not in the list, the index becomes -1. The setter then leaves
			// CurrentTagDef as currentTag, because -1 is out of range.
			this.CurrentIndex = this._possibleValues.FindIndex((CustomizationTagDef f) => f == currentTag);
			if (this.CurrentIndex < 0)
			{
				// The error is only logged and setup continues, so a later NextOption steps from
				// -1 to index 0.
				Debug.LogError(string.Format("negative index with CurrentTagDef:{0} in {1}, possibly soldier from tutorial", this.CurrentTagDef, this));
			}
			// Assigning the event replaces any earlier subscriber rather than adding another, so
			// calling Init again does not stack callbacks.
			this.OnValueChanged = onValueChanged;
			this.DisplayState();
			// Each handler is removed before it is added, so every button keeps exactly one
			// handler across repeated Init calls.
			this.LeftArrow.PointerClicked -= new PhoenixGeneralButton.GeneralButtonPointerClickedEventHandler(this.PreviousOption);
			this.LeftArrow.PointerClicked += new PhoenixGeneralButton.GeneralButtonPointerClickedEventHandler(this.PreviousOption);
			this.RightArrow.PointerClicked -= new PhoenixGeneralButton.GeneralButtonPointerClickedEventHandler(this.NextOption);
			this.RightArrow.PointerClicked += new PhoenixGeneralButton.GeneralButtonPointerClickedEventHandler(this.NextOption);
			this.CentralButton.PointerClicked -= new PhoenixGeneralButton.GeneralButtonPointerClickedEventHandler(this.NextOption);
			this.CentralButton.PointerClicked += new PhoenixGeneralButton.GeneralButtonPointerClickedEventHandler(this.NextOption);
			// Init always re-enables the section. _notAvailableText keeps its earlier value
			// because null is passed.
			this.SetEnabled(true, null);
		}

		public void SetEnabled(bool enabled, LocalizedTextBind notAvailableText = null)
		{
			this._enabled = enabled;
			// The object is activated even when the section is disabled, because the disabled
			// state shows the not-available text instead of hiding the row.
			base.gameObject.SetActive(true);
			this.LeftArrow.SetEnabled(enabled);
			this.RightArrow.SetEnabled(enabled);
			this.CentralButton.SetEnabled(enabled);
			// Passing null keeps the previously set text, so it only needs to be given once.
			if (notAvailableText != null)
			{
				this._notAvailableText = notAvailableText;
			}
			this.DisplayState();
		}

		public void PreviousOption()
		{
			if (!this._enabled)
			{
				return;
			}
			int currentIndex = this.CurrentIndex;
			this.CurrentIndex = currentIndex - 1;
			// With 5 values and index 0, the index goes to -1 and wraps to 4, and the Supersection
			// steps back one. With an empty list the index becomes -1 and the tag stays unchanged.
			if (this.CurrentIndex < 0)
			{
				this.CurrentIndex = this._possibleValues.Count - 1;
				if (this.Supersection != null)
				{
					this.Supersection.PreviousOption();
				}
			}
			this.OnNewValue();
		}

		public void NextOption()
		{
			if (!this._enabled)
			{
				return;
			}
			int currentIndex = this.CurrentIndex;
			this.CurrentIndex = currentIndex + 1;
			// With 5 values and index 4, the index goes to 5 and wraps to 0, and the Supersection
			// steps forward one.
			if (this.CurrentIndex >= this._possibleValues.Count)
			{
				this.CurrentIndex = 0;
				if (this.Supersection != null)
				{
					this.Supersection.NextOption();
				}
			}
			this.OnNewValue();
		}

		public void Randomize()
		{
			if (!this._enabled)
			{
				return;
			}
			// The integer Random.Range excludes its upper bound, so the result is 0 to Count-1.
			// The Supersection is left untouched.
			this.CurrentIndex = UnityEngine.Random.Range(0, this._possibleValues.Count);
			this.OnNewValue();
		}

		private void OnNewValue()
		{
			this.DisplayState();
			// The delegate is copied to a local before the null check, and the display is
			// refreshed before listeners are told.
			Action<CustomizationTagDef> onValueChanged = this.OnValueChanged;
			if (onValueChanged == null)
			{
				return;
			}
			onValueChanged(this.CurrentTagDef);
		}

		public UIModuleCustomizationSection Supersection { get; set; }

		private void DisplayState()
		{
			string displayText = null;
			// A section-wide DisplayLocalization takes priority, but only once a valid index
			// exists. Otherwise the tag's own display text is used.
			if (this.DisplayLocalization != null && !string.IsNullOrWhiteSpace(this.DisplayLocalization.LocalizationKey) && this.CurrentIndex >= 0)
			{
				displayText = this.DisplayLocalization.Localize();
			}
			else if (this.CurrentTagDef != null)
			{
				if (this.CurrentTagDef.CustomizationDisplay != null && !string.IsNullOrWhiteSpace(this.CurrentTagDef.CustomizationDisplay.LocalizationKey))
				{
					displayText = this.CurrentTagDef.CustomizationDisplay.Localize(null);
				}
			}
			else
			{
				displayText = this.MissingTagLocalization.LocalizationKey;
			}
			// A disabled section shows only the not-available text and hides the swatch, skipping
			// the number and colour.
			if (!this._enabled)
			{
				this.CurrentItem.GetComponent<Text>().text = this._notAvailableText.Localize();
				this.ImageBox.transform.parent.gameObject.SetActive(false);
				return;
			}
			// The index is 1-based, and the parent's index adds whole pages. For example, a parent
			// index of 2, a count of 5 and an own index of 3 give 1 + 3 + 10 = 14.
			int shownNumber = 1 + this.CurrentIndex;
			if (this.Supersection != null)
			{
				shownNumber += this.Supersection.CurrentIndex * this._possibleValues.Count;
			}
			if (string.IsNullOrWhiteSpace(displayText))
			{
				this.CurrentItem.GetComponent<Text>().text = shownNumber.ToString();
			}
			else
			{
				// A {0} in the display text is replaced by the shown number. Text without {0} is
				// shown unchanged.
				displayText = displayText.Replace("{0}", shownNumber.ToString());
				this.CurrentItem.GetComponent<Text>().text = displayText;
			}
			// Only colour tags show the swatch; any other tag hides its parent object.
			CustomizationColorTagDef customizationColorTagDef = this.CurrentTagDef as CustomizationColorTagDef;
			if (customizationColorTagDef == null)
			{
				this.ImageBox.transform.parent.gameObject.SetActive(false);
				return;
			}
			this.ImageBox.transform.parent.gameObject.SetActive(true);
			this.ImageBox.color = this._customization.CustomizationPaletteDef.MatchColor(customizationColorTagDef);
		}

		public CustomizationTagDef CurrentTagDef { get; private set; }

		public int CurrentIndex
		{
			get
			{
				return this._currentIndex;
			}
			private set
			{
				this._currentIndex = value;
				// An out-of-range value is still stored, but CurrentTagDef keeps its previous tag.
				if (this._currentIndex >= 0 && this._currentIndex < this._possibleValues.Count)
				{
					this.CurrentTagDef = this._possibleValues[this._currentIndex];
				}
			}
		}

		public LocalizedTextBind DisplayLocalization;

		public LocalizedTextBind MissingTagLocalization;

		[LinkableUIAsset]
		public Localize Title;

		[LinkableUIAsset]
		public Localize CurrentItem;

		[LinkableUIAsset]
		public PhoenixGeneralButton LeftArrow;

		[LinkableUIAsset]
		public PhoenixGeneralButton RightArrow;

		[LinkableUIAsset]
		public PhoenixGeneralButton CentralButton;

		[LinkableUIAsset]
		public Image ImageBox;

		/// <summary>
		/// The value is -1 until Init finds the current tag in the list.
		/// </summary>
		private int _currentIndex = -1;

		private bool _enabled = true;

		private List<CustomizationTagDef> _possibleValues;

		private HumanCustomizationDef _customization;

		private LocalizedTextBind _notAvailableText;
	}
}
