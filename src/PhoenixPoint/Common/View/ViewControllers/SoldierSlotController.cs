/*
 * Shows one soldier's class icons, level and name, and passes the soldier to ActorSelected when
 * the slot's Button is clicked.
 */
using System;
using Base.Defs;
using Base.UI;
using PhoenixPoint.Common.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewControllers
{
	public class SoldierSlotController : MonoBehaviour
	{
		public ICommonActor Soldier { get; private set; }

		[LinkableUIAsset]
		public ActorClassIconElement IconElement;

		[LinkableUIAsset]
		public Text LevelLabel;

		[LinkableUIAsset]
		public Text NameLabel;

		public bool CapitalizedName;

		public Action<ICommonActor> ActorSelected;
		private void Awake()
		{
			// Removing before adding keeps OnClicked subscribed only once to onClick.
			GetComponent<Button>().onClick.RemoveListener(OnClicked);
			GetComponent<Button>().onClick.AddListener(OnClicked);
		}

		public void SetSoldierData(ICommonActor soldier)
		{
			Soldier = soldier;
			IconElement.SetClassIcons(Soldier.ClassViewElementDefs);
			// Actors without level progression show an empty level label.
			if (Soldier.LevelProgression != null)
			{
				LevelLabel.text = Soldier.LevelProgression.Level.ToString();
			}
			else
			{
				LevelLabel.text = string.Empty;
			}
			string displayName = soldier.DisplayName;
			if (CapitalizedName)
			{
				// ToUpper uses the current culture's casing rules.
				displayName = displayName.ToUpper();
			}
			NameLabel.text = displayName;
		}

		private void OnClicked()
		{
			// Clicks before SetSoldierData, or with no ActorSelected subscriber, are ignored.
			if (Soldier != null && ActorSelected != null)
			{
				ActorSelected(Soldier);
			}
		}
	}
}
