/*
 * A briefing panel is filled in before squad deployment, showing the mission name, the description
 * and the squad slot counter. Clicks on the deploy button are forwarded to the DeploySquad
 * delegate. Text components are collected from the container's children on the first
 * SetMissionBriefing call and reused after that. Each briefing hides every container child and
 * then shows only the first text, which holds the description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.UI;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
	public class UIModuleDeploymentMissionBriefing : UIModuleBehavior
	{
		private void Awake()
		{
			// The listener is added once in Awake and reads DeploySquad at click time, so the
			// delegate can be assigned or changed later.
			this.DeployButton.BaseButton.onClick.AddListener(new UnityAction(this.OnDeployButtonClicked));
		}

		public void SetMissionBriefing(GeoMission mission)
		{
			this.MissionNameText.text = mission.MissionName.Localize();
			// The cache is filled only while it is empty, so children added to the container
			// afterwards are not picked up.
			if (this._objectivesTexts.Count == 0)
			{
				this.AddObjectivesTexts();
			}
			// Hiding all children first stops lines left from a previous mission from staying
			// visible.
			this.ClearObjectives();
			this.SetMissionDescription(mission.MissionDescription);
		}

		public void SetCurrentDeployment(int currentDeploymentNumber, int maxDeployment)
		{
			// The localized format takes the used count as {0} and the maximum as {1}; for
			// example, 3 and 8 fill "3 of 8"-style text.
			this.SquadSlotsUsedText.text = string.Format(this.SquadSlotsUsedTextKey.Localize(), currentDeploymentNumber.ToString(), maxDeployment.ToString());
		}

		private void SetMissionObjective(MissionObjectiveData[] objectives)
		{
			// This check compares against the number of children, not the number of cached Text
			// components.
			if (objectives.Count<MissionObjectiveData>() > this.ObjectivesTextContainer.transform.childCount)
			{
				throw new Exception("Add more objective texts to the container. Mission objectives are more than the text objects in the container.");
			}
			for (int i = 0; i < objectives.Count<MissionObjectiveData>(); i++)
			{
				// Each line is written as "- " followed by the localized summary in upper case.
				this._objectivesTexts[i].text = "- " + objectives[i].Summary.Localize().ToUpperInvariant();
				this._objectivesTexts[i].gameObject.SetActive(true);
			}
		}

		private void SetMissionDescription(LocalizedTextBind description)
		{
			// The description always goes into the first cached text, so the container needs at
			// least one Text child.
			this._objectivesTexts[0].text = description.Localize();
			this._objectivesTexts[0].gameObject.SetActive(true);
		}

		private void ClearObjectives()
		{
			foreach (object child in this.ObjectivesTextContainer.transform)
			{
				((Transform)child).gameObject.SetActive(false);
			}
		}

		private void AddObjectivesTexts()
		{
			foreach (object child in this.ObjectivesTextContainer.transform)
			{
				Text objectiveText = ((Transform)child).GetComponent<Text>();
				// Children without a Text component are skipped, so list positions can differ from
				// child positions.
				if (objectiveText != null)
				{
					this._objectivesTexts.Add(objectiveText);
				}
			}
		}

		private void OnDeployButtonClicked()
		{
			// A null DeploySquad makes the click do nothing.
			Action deploySquad = this.DeploySquad;
			if (deploySquad == null)
			{
				return;
			}
			deploySquad();
		}

		public Action DeploySquad;

		private List<Text> _objectivesTexts = new List<Text>();

		[Header("Linkable objects")]
		[LinkableUIAsset]
		public PhoenixGeneralButton DeployButton;

		[LinkableUIAsset]
		public Text MissionNameText;

		[LinkableUIAsset]
		public Text MissionDescriptionText;

		[LinkableUIAsset]
		public GameObject ObjectivesTextContainer;

		[LinkableUIAsset]
		public Text SquadSlotsUsedText;

		[LinkableUIAsset]
		public LocalizedTextBind SquadSlotsUsedTextKey;

		[LinkableUIAsset]
		public LocalizedTextBind DeployConfirmationTextKey;

		[LinkableUIAsset]
		public PhoenixGeneralButton BackButton;

		[Header("Localized text binds")]
		[LinkableUIAsset]
		public LocalizedTextBind VehicleDeploymentErrorMessageText;
	}
}
