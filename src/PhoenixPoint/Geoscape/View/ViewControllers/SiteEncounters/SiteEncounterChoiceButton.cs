/*
 * One encounter choice button that shows its text and passes pointer enter, with the stored
 * choice, and pointer exit on to subscribers.
 */
using System;
using PhoenixPoint.Geoscape.Events;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.SiteEncounters
{
    public class SiteEncounterChoiceButton : MonoBehaviour
    {
		public Action<GeoEventChoice> ChoicePointerEnter;
		public Action ChoicePointerExit;

		public Text ChoiceText;
		private GeoEventChoice _choice;

		public void SetChoice(GeoEventChoice choice, string choiceText)
		{
			this.ChoiceText.text = choiceText;
            _choice = choice;
		}

		/// <summary>
		/// Sends whatever SetChoice last stored, so it is null if SetChoice has not run.
		/// </summary>
		public void OnPointerEnter()
		{
			if(ChoicePointerEnter != null)
			{
				ChoicePointerEnter(_choice);
			}
		}

		public void OnPointerExit()
		{
			if(ChoicePointerExit != null)
			{
				ChoicePointerExit();
			}
		}
	}
}
