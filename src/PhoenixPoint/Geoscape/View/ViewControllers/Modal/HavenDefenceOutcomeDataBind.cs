/*
 * Fills a haven defence outcome modal from the GeoHavenDefenseMission in its data. It shows a
 * random background for the haven owner's faction, the owner's icon and site name, the diplomacy
 * changes from the reward's ApplyResult, and the reward itself. The hide subscription is made on
 * the first show only. A _shown flag ignores further shows until hide clears it.
 */
using System;
using System.Linq;
using Base;
using Base.UI;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal;

public class HavenDefenceOutcomeDataBind : MonoBehaviour, IModalHandler
{
	[Serializable]
	public class HavenFactionImageMapping
	{
		public GeoFactionDef Faction;

		public Sprite[] Images;
	}

	public ModalCommonResources CommonResources;

	public AttitudeChangeController AttitudeChange;

	public HavenFactionImageMapping[] Images;

	public Image Background;

	public TopBarController TopBar;

	public RewardsController Rewards;

	private bool _shown;

	private UIModal _modal;

	public void ModalShowHandler(UIModal modal)
	{
		if (_shown)
		{
			return;
		}
		_shown = true;
		if (_modal == null)
		{
			_modal = modal;
			_modal.OnModalHide += ModalHideHandler;
		}
		GeoHavenDefenseMission geoHavenDefenseMission = (GeoHavenDefenseMission)modal.Data;
		GeoSite site = geoHavenDefenseMission.Site;
		HavenFactionImageMapping[] images = Images;
		HavenFactionImageMapping havenFactionImageMapping = images?.FirstOrDefault((HavenFactionImageMapping fim) => fim.Faction == site.Owner.Def);
		// The background changes only when the owner's faction has a mapping; otherwise it keeps
		// its previous sprite.
		if (havenFactionImageMapping != null)
		{
			Background.sprite = havenFactionImageMapping.Images.GetRandomElement();
		}
		Sprite icon = CommonResources.GetFactionInfo(site.Owner).Icon;
		TopBar.Icon.sprite = icon;
		TopBar.Subtitle.text = site.LocalizedSiteName;
		// Attitude changes come from the reward's ApplyResult, while the rewards panel is given
		// the whole reward object.
		GeoFactionRewardApplyResult applyResult = geoHavenDefenseMission.Reward.ApplyResult;
		AttitudeChange.SetAttitudes(applyResult.Diplomacy);
		Rewards.SetReward(geoHavenDefenseMission.Reward);
	}

	public void ModalHideHandler()
	{
		_shown = false;
	}
}
