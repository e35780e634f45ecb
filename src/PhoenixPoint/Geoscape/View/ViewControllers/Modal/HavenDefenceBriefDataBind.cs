/*
 * Fills a haven defence briefing modal from the GeoHavenDefenseMission in its data. It sets a
 * background chosen by the haven owner's faction and the mission's objective and zone, plus owner
 * and attacker icons and the leader's name and attitude toward the viewer faction. It also shows
 * both sides' deployment points, the objective text and the potential reward. Awake subscribes
 * only to the modal's hide event, so showing must go through the public ModalShowHandler(UIModal),
 * which stores the modal and runs the private overload. A _shown flag turns repeat shows into
 * no-ops until hide clears it.
 */
using System;
using System.Linq;
using Base;
using Base.UI;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Missions;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal;

[RequireComponent(typeof(UIModal))]
public class HavenDefenceBriefDataBind : MonoBehaviour, IModalHandler
{
	[Serializable]
	public class ImagesFilter
	{
		public HavenDefenseObjectiveType Objective;

		public MissionTagDef ZoneTag;

		public Sprite[] Images;

		/// <summary>
		/// A filter matches when each criterion it sets is met. An Objective of zero accepts any
		/// objective and a null ZoneTag accepts any zone. Otherwise the objective must be equal and
		/// the attacked zone's plot tags must contain the tag. For example, a filter with Objective
		/// zero and no ZoneTag matches every mission.
		/// </summary>
		public bool Match(GeoHavenDefenseMission mission)
		{
			if (Objective != 0 && mission.ObjectiveType != Objective)
			{
				return false;
			}
			if (ZoneTag != null)
			{
				if (mission.AttackedZone.Def.PlotZoneTags.All((MissionTagDef tag) => tag != ZoneTag))
				{
					return false;
				}
			}
			return true;
		}
	}

	[Serializable]
	public class HavenFactionImageMapping
	{
		public GeoFactionDef Faction;

		public ImagesFilter[] Images;
	}

	public HavenFactionImageMapping[] Images;

	public ModalCommonResources CommonResources;

	public CommonMissionDataController CommonMissionData;

	public Image Background;

	public TopBarController TopBar;

	public LeaderInfoController LeaderInfo;

	public StrengthInfoController StrengthInfo;

	public ObjectivesController Objectives;

	public RewardsController Rewards;

	public AttitudeChangeController Attitude;

	public LocalizedTextBind ObjectiveTextCivilians;

	public LocalizedTextBind ObjectiveTextStructuralTargets;

	[Header("Sounds")]
	public AK.Wwise.Event ShowSound;

	private bool _shown;

	private UIModal _modal;

	private void Awake()
	{
		_modal = GetComponentInParent<UIModal>();
		_modal.OnModalHide += ModalHideHandler;
	}

	private void ModalShowHandler()
	{
		if (!_shown)
		{
			_shown = true;
			GeoHavenDefenseMission geoHavenDefenseMission = (GeoHavenDefenseMission)_modal.Data;
			// The threat level is generated from the mission def here, before the common mission
			// data is filled from the same mission.
			geoHavenDefenseMission.GenerateMissionThreatLevel(geoHavenDefenseMission.MissionDef);
			CommonMissionData.SetData(CommonResources, geoHavenDefenseMission);
			// Faction entries are matched on the site owner's def. Within the first matching
			// entry, filters are tried in array order and the first match supplies the images, so
			// specific filters must come before catch-all ones.
			HavenFactionImageMapping factionImages = Images?.FirstOrDefault((HavenFactionImageMapping fim) => fim.Faction == geoHavenDefenseMission.Site.Owner.Def);
			if (factionImages != null)
			{
				Sprite[] backgrounds = null;
				ImagesFilter[] filters = factionImages.Images;
				foreach (ImagesFilter filter in filters)
				{
					if (filter.Match(geoHavenDefenseMission))
					{
						backgrounds = filter.Images;
						break;
					}
				}
				// With no matching faction entry or filter, the background keeps whatever sprite
				// it had; otherwise one image is picked at random.
				if (backgrounds != null)
				{
					Background.sprite = backgrounds.GetRandomElement();
				}
			}
			GeoSite site = geoHavenDefenseMission.Site;
			Sprite ownerIcon = CommonResources.GetFactionInfo(site.Owner).Icon;
			TopBar.Icon.sprite = ownerIcon;
			TopBar.Subtitle.text = site.LocalizedSiteName;
			LeaderInfo.LeaderName.text = geoHavenDefenseMission.Haven.LeaderName;
			int diplomacy = geoHavenDefenseMission.Haven.Leader.Diplomacy.GetDiplomacy(site.GeoLevel.ViewerFaction);
			// The sign, then the size: 15 is shown as "+15", -15 as "-15" and 0 as "0".
			LeaderInfo.Attitude.text = $"{Base.Utils.Maths.Utl.SignString(diplomacy)}{Mathf.Abs(diplomacy)}";
			// The attacker's icon comes from the faction looked up by the mission's attacker
			// faction, while the defender reuses the owner's icon.
			GeoFaction faction = site.GeoLevel.GetFaction(geoHavenDefenseMission.AttackerFaction);
			Sprite attackerIcon = CommonResources.GetFactionInfo(faction).Icon;
			StrengthInfo.AttackerIcon.sprite = attackerIcon;
			int friendlyAttackerDeploymentPoints = geoHavenDefenseMission.FriendlyAttackerDeploymentPoints;
			StrengthInfo.AttackerStrength.text = friendlyAttackerDeploymentPoints.ToString();
			StrengthInfo.DefenderIcon.sprite = ownerIcon;
			int friendlyDefenderDeploymentPoints = geoHavenDefenseMission.FriendlyDefenderDeploymentPoints;
			StrengthInfo.DefenderStrength.text = friendlyDefenderDeploymentPoints.ToString();
			// Any objective type other than ProtectCivilians gets the structural targets text.
			Objectives.Objectives.text = ((geoHavenDefenseMission.ObjectiveType == HavenDefenseObjectiveType.ProtectCivilians) ? ObjectiveTextCivilians.Localize() : ObjectiveTextStructuralTargets.Localize());
			MissionRewardDescription potentialReward = geoHavenDefenseMission.GetPotentialReward();
			Attitude.SetAttitudes(potentialReward.DiplomacyChange);
			// Rewards are cleaned before the potential reward's resources are added, so entries
			// from an earlier show do not remain.
			Rewards.Clean();
			Rewards.SetResources(potentialReward.Resources);
			if (ShowSound.IsValid())
			{
				ShowSound.Post(base.gameObject);
			}
		}
	}

	public void ModalShowHandler(UIModal modal)
	{
		_modal = modal;
		ModalShowHandler();
	}

	public void ModalHideHandler()
	{
		_shown = false;
	}
}
