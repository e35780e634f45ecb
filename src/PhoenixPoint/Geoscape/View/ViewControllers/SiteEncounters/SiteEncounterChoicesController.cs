/*
 * Builds the choice buttons for a site encounter event and forwards their clicks and hovers.
 * SetChoices clears the root and adds one prefab per event choice, or a single placeholder when
 * the event has none, keeping the buttons in _choices in creation order. Each label is the
 * localized choice text with event tokens replaced, followed by a colored note for each positive
 * resource cost. A button is interactable only when the faction passes that choice's requirements.
 */
using System;
using System.Collections.Generic;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Events;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;
using UnityEngine.UI;



namespace PhoenixPoint.Geoscape.View.ViewControllers.SiteEncounters
{
    public class SiteEncounterChoicesController : MonoBehaviour
    {
		public Action<GeoEventChoice> ChoiceSelected;
		public Action<GeoEventChoice> ChoiceButtonPointerEnter;
		public Action ChoiceButtonPointerExit;

		[Tooltip("Parameters: [0]Requirement Text, [1]Requirement amount, [2]Requirement Text Color")]
		public string RequirementTextPattern;

		//localized texts
		[LinkableUIAsset]
		public UIColorsDef RequirementTextColor;
		public LocalizedTextBind MaterialResourcesTextKey;
		public LocalizedTextBind TechResourcesTextKey;
		public LocalizedTextBind SuppliesResourcesTextKey;
		public LocalizedTextBind EmptyChoiceTextKey;

		private string _requirementTextColorString;

		private List<SiteEncounterChoiceButton> _choices;
		public void Awake()
		{
			// Cached as a hex RGB string without a leading '#', for slot {2} of
			// RequirementTextPattern.
			_requirementTextColorString = ColorUtility.ToHtmlStringRGB(RequirementTextColor.SecondaryUIColor);
		}

		public void SetChoices(GeoFaction faction, GameObject root, GameObject choicePrefab, GeoscapeEvent eventData)
		{
			// Hidden during the rebuild and shown again once every choice is added.
			root.gameObject.SetActive(false);
			ClearChoices(root);
			if(eventData.EventData.Choices.Count == 0)
			{
				// A placeholder choice with only the empty-choice text, so the player still gets
				// one button.
				var defaultChoice = new GeoEventChoice { Text = EmptyChoiceTextKey };
				AddChoice(faction, defaultChoice, root, choicePrefab, eventData.Context);
			}
			else
			{
				foreach (var choice in eventData.EventData.Choices)
				{
					AddChoice(faction, choice, root, choicePrefab, eventData.Context);
				}
			}
			
			root.gameObject.SetActive(true);
		}

		private void AddChoice(GeoFaction faction, GeoEventChoice choice, GameObject root, GameObject choicePrefab, GeoscapeEventContext context)
		{
			var choiceViewObject = GameObject.Instantiate(choicePrefab, root.transform);
			var choiceController = choiceViewObject.GetComponent<SiteEncounterChoiceButton>();
			
			// Tokens are replaced after localization, so they are looked for in the translated
			// text.
			string choiceText = context.ReplaceEventTokens(choice.Text.Localize());
			if (choice.Requirments != null)
			{
				var suppliesRequirement = choice.Requirments.Resources.Values.Find(r => r.Type == ResourceType.Supplies);
				var materialRequirement = choice.Requirments.Resources.Values.Find(r => r.Type == ResourceType.Materials);
				var techRequirement = choice.Requirments.Resources.Values.Find(r => r.Type == ResourceType.Tech);

				// Notes are appended in the order tech, materials, supplies, and only for positive
				// amounts. Tech 50, materials 0 and supplies 20 give the choice text followed by a
				// tech note, then a supplies note.
				if(techRequirement.Value > 0)
				{
					choiceText += " " + string.Format(RequirementTextPattern, TechResourcesTextKey.Localize(), techRequirement.Value, _requirementTextColorString);
				}
				if (materialRequirement.Value > 0)
				{
					choiceText += " " + string.Format(RequirementTextPattern, MaterialResourcesTextKey.Localize(), materialRequirement.Value, _requirementTextColorString);
				}
				if (suppliesRequirement.Value > 0)
				{
					choiceText += " " + string.Format(RequirementTextPattern, SuppliesResourcesTextKey.Localize(), suppliesRequirement.Value, _requirementTextColorString);
				}
			}

            choiceController.SetChoice(choice, choiceText);
			choiceController.ChoicePointerEnter += OnChoicePointerEnter;
			choiceController.ChoicePointerExit += OnChoicePointerExit;

			var choiceButton = choiceViewObject.GetComponent<Button>();
			choiceButton.interactable		= choice.PassRequirements(faction, context);
			// The lambda captures this choice, so each button reports its own choice.
			choiceButton.onClick.AddListener(() => { if (ChoiceSelected != null) { ChoiceSelected(choice); } });

			_choices.Add(choiceController);
		}

		public void ClearChoices(GameObject root)
		{
			Base.UnityUtil.DestroyChildren(root.transform, false);
			// _choices is created only here, so AddChoice and SelectFirstChoicheOption depend on
			// ClearChoices having run first.
			_choices = new List<SiteEncounterChoiceButton>();

        }

		public void OnChoicePointerEnter(GeoEventChoice choice)
		{
			if(ChoiceButtonPointerEnter != null)
			{
				ChoiceButtonPointerEnter(choice);
			}
		}

		public void OnChoicePointerExit()
		{
			if(ChoiceButtonPointerExit != null)
			{
				ChoiceButtonPointerExit();
			}
		}

        /// <summary>
        /// With forceSelection the first button is clicked whenever any exist; without it, only
        /// when exactly one exists, so two or more choices wait for the player. Invoking onClick
        /// directly runs the listener whether or not the button is interactable.
        /// </summary>
        public void SelectFirstChoicheOption(bool forceSelection)
        {
			bool shouldSelect = false;
			if (forceSelection)
            {
				if (_choices.Count > 0)
				{
					shouldSelect = true;
				}
			}
			else
            {
				if (_choices.Count == 1)
				{
					shouldSelect = true;
				}
			}
			
			if (shouldSelect)
            {
                _choices[0].GetComponent<Button>().onClick.Invoke();
            }
        }
	}
}
