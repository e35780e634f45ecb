/*
 * Drives one row of the manufacturing queue, showing the queued item's icon, name, progress, time
 * left and, for class-tagged items, a class icon. Init reads progress, the current job and the
 * time left from the faction's manufacture component. It hides the send-to-top button on the job
 * being built and shows the progress bar only for that job or one with progress. Start wires the
 * cancel and send-to-top buttons to OnCancel and SendToTopHandler, and pointer enter, exit and
 * click are forwarded to the InteractHandler properties.
 */
using System;
using System.Linq;
using Base;
using Base.Core;
using Base.UI;
using I2.Loc;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Manufacturing
{
	public class GeoManufactureQueueItem : MonoBehaviour, IManufacturableUIElement, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IPointerClickHandler
	{
		public ItemDef ItemDef { get; set; }

		public InteractHandler OnEnter { get; set; }

		public InteractHandler OnExit { get; set; }

		public InteractHandler OnClick { get; set; }

		public RectTransform ElementTransform
		{
			get
			{
				return this.ListItemTransform;
			}
		}

		public ItemManufacturing.ManufactureQueueItem QueueElement { get; private set; }

		/// <summary>
		/// Queue rows always report true, the counterpart of the list row's false.
		/// </summary>
		public bool IsInQueue
		{
			get
			{
				return true;
			}
		}

		private void Start()
		{
			// Both handlers are read at click time, so they may be assigned after Start; a null
			// handler makes the click do nothing.
			this.CancelQueueButton.onClick.AddListener(delegate()
			{
				Action<GeoManufactureQueueItem> onCancel = this.OnCancel;
				if (onCancel == null)
				{
					return;
				}
				onCancel(this);
			});
			this._parentContainer = base.GetComponentInParent<Canvas>();
			this._parent = (base.transform.parent as RectTransform);
			this.SendToTopButton.BaseButton.onClick.AddListener(delegate()
			{
				Action<GeoManufactureQueueItem> sendToTopHandler = this.SendToTopHandler;
				if (sendToTopHandler == null)
				{
					return;
				}
				sendToTopHandler.Invoke(this);
			});
		}

		public void Init(ItemManufacturing.ManufactureQueueItem element, GeoFaction faction, bool isNew = false)
		{
			base.gameObject.SetActive(true);
			float progress = faction.Manufacture.GetProgress(element);
			bool isCurrent = faction.Manufacture.Current == element;
			this.QueueElement = element;
			this.ItemDef = element.Item.RelatedItemDef;
			// Without a ViewElementDef the icon is cleared to null.
			this.ItemIcon.sprite = (this.ItemDef.ViewElementDef != null) ? this.ItemDef.ViewElementDef.InventoryIcon : null;
			Localize nameLocalize = this.ItemName.GetComponent<Localize>();
			if (nameLocalize != null)
			{
				nameLocalize.SetTerm(this.ItemDef.GetDisplayName().LocalizationKey);
			}
			// Takes the first tag of ClassTagDef type; aircraft and ground vehicles never show a
			// class icon even when tagged.
			ClassTagDef classTag = this.ItemDef.Tags.FirstOrDefault((GameTagDef tag) => tag is ClassTagDef) as ClassTagDef;
			bool showClassIcon = classTag != null && !(this.ItemDef is VehicleItemDef) && !(this.ItemDef is GroundVehicleItemDef);
			this.ClassIcon.transform.parent.gameObject.SetActive(showClassIcon);
			// The bar shows for the current job, or for any job whose progress is above zero.
			bool showProgress = isCurrent || progress > 0f;
			this.ProgressBar.gameObject.SetActive(showProgress);
			this.SendToTopButton.gameObject.SetActive(!isCurrent);
			if (showProgress)
			{
				// Progress is used as a 0 to 1 fraction, e.g. 0.4 fills the slider to 40%.
				this.ProgressBar.minValue = 0f;
				this.ProgressBar.value = progress;
				this.ProgressBar.maxValue = 1f;
			}
			TimeUnit totalTimeLeft = faction.Manufacture.GetTotalTimeLeft(element);
			Localize timeLocalize = this.ManufactureTimeText.GetComponent<Localize>();
			// Infinity goes through the Localize term. Otherwise the component is disabled so the
			// computed text is written straight to the label.
			if (totalTimeLeft == TimeUnit.Invalid || totalTimeLeft == TimeUnit.Max)
			{
				timeLocalize.enabled = true;
				timeLocalize.SetTerm(this.InfinityText.LocalizationKey);
			}
			else
			{
				timeLocalize.enabled = false;
				// Days are always included and joined to hours with no separator, e.g. 36 hours
				// gives 1 day and 12 hours, and 5.2 hours gives 0 days and 6 hours.
				int daysLeft = Mathf.FloorToInt((float)totalTimeLeft.TimeSpan.TotalDays);
				int hoursLeft = Mathf.CeilToInt((float)totalTimeLeft.TimeSpan.TotalHours % 24f);
				this.ManufactureTimeText.text = string.Format(this.DaysText.Localize(null), daysLeft) + string.Format(this.HoursText.Localize(null), hoursLeft);
			}
			if (showClassIcon)
			{
				// The icon comes from the first available specialization with the same class tag;
				// if the faction has none, the icon container is hidden again.
				SpecializationDef specializationDef = faction.AvailableCharacterSpecializations.FirstOrDefault((SpecializationDef c) => c.ClassTag == classTag);
				if (specializationDef != null)
				{
					this.ClassIcon.sprite = specializationDef.ViewElementDef.SmallIcon;
				}
				else
				{
					this.ClassIcon.transform.parent.gameObject.SetActive(false);
				}
			}
			this._isCurrent = isCurrent;
		}

		/// <summary>
		/// Queue rows have no new-item marker, so this does nothing.
		/// </summary>
		public void SetIsNew(bool IsNew)
		{
		}

		/// <summary>
		/// Selection only toggles the rollover highlight here.
		/// </summary>
		public void SetSelected(bool selected)
		{
			this.Rollover.SetActive(selected);
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			InteractHandler onEnter = this.OnEnter;
			if (onEnter == null)
			{
				return;
			}
			onEnter(this);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			InteractHandler onExit = this.OnExit;
			if (onExit == null)
			{
				return;
			}
			onExit(this);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			InteractHandler onClick = this.OnClick;
			if (onClick == null)
			{
				return;
			}
			onClick(this);
		}

		[Header("Linkable objects")]
		[LinkableUIAsset(false)]
		public Image ItemIcon;

		[LinkableUIAsset(false)]
		public Text ItemName;

		[LinkableUIAsset(false)]
		public Text ManufactureTimeText;

		[LinkableUIAsset(false)]
		public Slider ProgressBar;

		[LinkableUIAsset(false)]
		public Button CancelQueueButton;

		[LinkableUIAsset(false)]
		public RectTransform ListItemTransform;

		[LinkableUIAsset(false)]
		public Image ClassIcon;

		[LinkableUIAsset(false)]
		public LocalizedTextBind DaysText;

		[LinkableUIAsset(false)]
		public LocalizedTextBind HoursText;

		[LinkableUIAsset(false)]
		public LocalizedTextBind InfinityText;

		[LinkableUIAsset(false)]
		public PhoenixGeneralButton SendToTopButton;

		[LinkableUIAsset(false)]
		public GameObject Rollover;

		public Action<GeoManufactureQueueItem> SendToTopHandler;

		public Action<GeoManufactureQueueItem> OnCancel;

		public Action<GeoManufactureQueueItem, PointerEventData> OnEnterDragHandler;

		public Action<GeoManufactureQueueItem, PointerEventData> OnExitDragHandler;

		public Action<GeoManufactureQueueItem, PointerEventData> OnDragHandler;

		private Canvas _parentContainer;

		private RectTransform _parent;

		private bool _dragging;

		private bool _isCurrent;
	}
}
