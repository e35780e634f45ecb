/*
 * Fills a research-complete modal from a GeoResearchCompleteData payload. It shows the finished
 * research's name, completion text and picture, the items it lets you manufacture, whether it
 * unlocks new research, its benefits text and any resource reward. Awake hooks the parent
 * UIModal's show and hide events and the new-research button. A _shown flag stops a second show
 * from rebuilding the panel until hide clears it. Clicking the new-research button sets
 * SwitchToResearchState on the payload and confirms the modal, so the flag is carried on the
 * confirmed data.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Input;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.GameTagsSharedData;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Entities.Research.Reward;
using PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal;

/// <summary>
/// Payload the modal carries: the finished research, and a flag that only the new-research button
/// sets to true before confirming.
/// </summary>
public class GeoResearchCompleteData
{
	public ResearchElement ResearchElement;

	public bool SwitchToResearchState;
}
public class GeoReseatchCompleteDataBind : MonoBehaviour, IModalHandler
{
	public Text ResearchNameText;

	public Text DescriptionText;

	public Image ResearchImage;

	public Image ResearchForegroundImage;

	public Sprite ResearchCompleteDefaultImage;

	public Sprite ResearchDefaultBackgroundImage;

	public VerticalScrollRectScroller Scroller;

	public ResearchTagDef OptionalTagDef;

	[Header("New manufactures group")]
	public GameObject ManufactureRewardsGroup;

	public RewardsController ResearchRewards;

	[Header("New researches group")]
	public GameObject NewResearchesGroup;

	public PhoenixGeneralButton NewResearchesButton;

	[Header("New effects group")]
	public GameObject NewEffectsLabel;

	public Text NewEffectsText;

	public ResourceIconContainer TechReward;

	public ResourceIconContainer MaterialReward;

	public ResourceIconContainer SuppliesReward;

	public ResourceIconContainer MutagenReward;

	public GameObject ResourceContainer;

	[Header("Sounds")]
	public AK.Wwise.Event ShowSound;

	private bool _shown;

	private UIModal _modal;

	/// <summary>
	/// Must run before the modal first shows, since showing, hiding and the button click all depend
	/// on the _modal reference and the subscriptions made here.
	/// </summary>
	private void Awake()
	{
		_modal = GetComponentInParent<UIModal>();
		_modal.OnModalShow += ModalShowHandler;
		_modal.OnModalHide += ModalHideHandler;
		NewResearchesButton.PointerClicked += NewResearchAvailableClicked;
	}

	private void ModalShowHandler()
	{
		ModalShowHandler(_modal);
	}

	public void ModalShowHandler(UIModal modal)
	{
		if (_shown)
		{
			return;
		}
		_shown = true;
		GeoResearchCompleteData geoResearchCompleteData = (GeoResearchCompleteData)modal.Data;
		ResearchNameText.text = geoResearchCompleteData.ResearchElement.GetLocalizedName();
		DescriptionText.text = geoResearchCompleteData.ResearchElement.ResearchDef.ViewElementDef.CompleteText.Localize();
		// The foreground is switched off first and re-enabled only when the research has no icon
		// asset of its own. In that case it shows the inventory icon over the default background,
		// or, with no inventory icon, the default complete image is used.
		ResearchForegroundImage.gameObject.SetActive(value: false);
		if (geoResearchCompleteData.ResearchElement.ResearchDef.ViewElementDef.ResearchIconHACK.Asset == null)
		{
			ResearchForegroundImage.gameObject.SetActive(value: true);
			if (geoResearchCompleteData.ResearchElement.ResearchDef.ViewElementDef.InventoryIcon != null)
			{
				ResearchImage.sprite = ResearchDefaultBackgroundImage;
				ResearchForegroundImage.sprite = geoResearchCompleteData.ResearchElement.ResearchDef.ViewElementDef.InventoryIcon;
			}
			else
			{
				ResearchImage.sprite = ResearchCompleteDefaultImage;
			}
		}
		else
		{
			ResearchImage.sprite = geoResearchCompleteData.ResearchElement.ResearchDef.ViewElementDef.ResearchIconHACK.Asset;
		}
		// The scroller is initialised on every show with the input controller taken from the game
		// object.
		InputController inputController = GameUtl.Game().GetComponent<InputController>();
		Scroller.Init(inputController);
		IEnumerable<ManufactureResearchRewardDef> manufactureRewards = geoResearchCompleteData.ResearchElement.ManufactureRewards;
		SharedGameTagsDataDef sharedGameTags = CommonHelpers.GetSharedGameTags();
		SetManufactureItemRewards(manufactureRewards, sharedGameTags);
		IEnumerable<ResearchElement> newResearches = geoResearchCompleteData.ResearchElement.UnlocksResearches;
		SetResearchRewards(newResearches, NewResearchesGroup);
		SetEffectRewards(geoResearchCompleteData.ResearchElement.ResearchDef.ViewElementDef);
		// Order matters: SetEffectRewards runs first, and SetResources then hides the benefits
		// text it may have shown. A research with resources therefore shows the resource row in
		// place of the benefits text, while an empty pack hides the resource row.
		if (geoResearchCompleteData.ResearchElement.ResearchDef.Resources.IsEmpty)
		{
			ResourceContainer.gameObject.SetActive(value: false);
		}
		else
		{
			SetResources(geoResearchCompleteData.ResearchElement.ResearchDef.Resources);
		}
		// The sound is posted from this object only when the Wwise event is valid.
		if (ShowSound.IsValid())
		{
			ShowSound.Post(base.gameObject);
		}
	}

	public void ModalHideHandler()
	{
		_shown = false;
	}

	private void SetManufactureItemRewards(IEnumerable<ManufactureResearchRewardDef> manufactureRewards, SharedGameTagsDataDef sharedTags)
	{
		// Every item of every manufacture reward is wrapped in a new GeoItem and added to a fresh
		// storage, so nothing carries over from a previous show.
		ItemStorage itemStorage = new ItemStorage();
		foreach (ManufactureResearchRewardDef manufactureReward in manufactureRewards)
		{
			foreach (ItemDef item in manufactureReward.Items)
			{
				itemStorage.AddItem(new GeoItem(item));
			}
		}
		// The group appears only if the storage ended up with items. The rewards controller is
		// cleaned without cleanAll, filled, and then has its added elements fixed, in that order.
		if (itemStorage.Items.Count > 0)
		{
			ManufactureRewardsGroup.SetActive(value: true);
			ResearchRewards.Clean(cleanAll: false);
			ResearchRewards.SetItems(itemStorage);
			ResearchRewards.FixAddedUIElements();
		}
		else
		{
			ManufactureRewardsGroup.SetActive(value: false);
		}
	}

	private void SetResearchRewards(IEnumerable<ResearchElement> newResearches, GameObject label)
	{
		// This only toggles the label's visibility; the unlocked researches themselves are not
		// listed here. Count() walks the whole sequence just to test for any element.
		if (newResearches.Count() > 0)
		{
			label.SetActive(value: true);
		}
		else
		{
			label.SetActive(value: false);
		}
	}

	private void SetEffectRewards(ResearchViewElementDef viewElement)
	{
		string benefitsText = viewElement.BenefitsText.Localize();
		// A null or empty localized benefits text hides both the label and the text; otherwise
		// both are shown with that text.
		if (string.IsNullOrEmpty(benefitsText))
		{
			NewEffectsLabel.gameObject.SetActive(value: false);
			NewEffectsText.gameObject.SetActive(value: false);
		}
		else
		{
			NewEffectsLabel.gameObject.SetActive(value: true);
			NewEffectsText.gameObject.SetActive(value: true);
			NewEffectsText.text = benefitsText;
		}
	}

	/// <summary>
	/// Shows the amount of each of the four resource types. The label is switched on even if
	/// SetEffectRewards hid it, while the benefits text is switched off.
	/// </summary>
	private void SetResources(ResourcePack pack)
	{
		NewEffectsText.gameObject.SetActive(value: false);
		ResourceContainer.gameObject.SetActive(value: true);
		NewEffectsLabel.gameObject.SetActive(value: true);
		MaterialReward.SetResource(pack.ByResourceType(ResourceType.Materials), true, true);
		TechReward.SetResource(pack.ByResourceType(ResourceType.Tech), true, true);
		SuppliesReward.SetResource(pack.ByResourceType(ResourceType.Supplies), true, true);
		MutagenReward.SetResource(pack.ByResourceType(ResourceType.Mutagen), true, true);
	}

	/// <summary>
	/// Uses the _modal stored in Awake, marks the payload and then confirms the modal.
	/// </summary>
	private void NewResearchAvailableClicked()
	{
		((GeoResearchCompleteData)_modal.Data).SwitchToResearchState = true;
		_modal.Confirm();
	}
}
