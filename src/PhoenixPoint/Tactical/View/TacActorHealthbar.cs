/*
 * Shows one actor's health pips, averaged armor pips, will points, status icons, bleed and poison
 * stack counts and a kill-chance skull, all in the actor's faction color. Awake flattens the row,
 * column and pip hierarchy into lists that UpdateHealth indexes, so it has to run before any
 * health redraw. Init caches the Health, WillPoints and Armor stats and the body state, hooks
 * their change events and the faction change, then draws everything once; OnDestroy unhooks the
 * same handlers. Setting DamagePrediction caches whole-number health damage, armor shred and kill
 * chance and redraws. LateUpdate then blinks the predicted pips and the skull each frame and
 * recounts bleed and poison levels.
 */
using Base;
using Base.Core;
using Base.Entities;
using Base.Entities.Statuses;
using Base.UI;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View
{
	public class TacActorHealthbar : UIActorElement, IHealthbar
	{
		/// <summary>
		/// Filled by Awake in row, then column, then pip order, with the rows reversed, so index k
		/// is the pip for health point k.
		/// </summary>
		private readonly List<GameObject> _columns = new List<GameObject>();
		private readonly List<Image> _hitPoints = new List<Image>();
		public FactionColor[] FactionColors;
		public Color HitPointTakenColor;
		public Color HitPointPredictionColor;
		public Color ArmourPointColor;
		public Color ArmourPointTakenColor;
		public Color ArmourPointPredictionColor;
		public TacActorHealthbarPopupsDef PopupsDef;
		[Header("Skull death indicator")]
		public AnimationCurve SkullIndicatorSpeedCoef;
		public AnimationCurve SkullIndicatorIntensityCoef;
		public int TestSpeedCoef;
		public int TestIntensityCoef;
		public int TestKillChancePercentage;
		public float TestSpeedEvaluate;
		public float TestSpeedIntensity;
		[Header("Status groups and icons")]
		public GameObject StatusGroupParent;
		public GameObject BleedStatusGroup;
		public GameObject BleedStackStatus;
		public GameObject PoisonStatusGroup;
		public GameObject PoisonStackStatus;
		public GameObject BurnStatusGroup;
		public GameObject BurnStackStatus;
		[Header("Linkable objects")]
		public ActorClassIconElement ClassIconSymbol;
		public Image ClassIconBackground;
		public Text WillPowerText;
		public Image SkullIndicator;
		public Text BleedStackCount;
		public Text PoisonStackCount;
		public Text BurnStackCount;
		public GameObject ArmorBar;
		public Image[] ArmorBarGroup;
		public GameObject[] StaticStatusIcons;
		public GameObject[] HealthBarRows;
		public TacActorHealthbarStatusPopups StatusPopup;
		public TacActorHealthbarBodyParts[] BodyPartsGroup;
		private StatusStat Health;
		private StatusStat Armor;
		private StatusStat WillPoints;
		private CharacterBodyState _bodyState;
		private StatusComponent _status;
		private Color _factionColor;
		private Animator _animator;
		private DamagePrediction _damagePrediction;
		/// <summary>
		/// The prediction fields are truncated ints and are all zero while no prediction is set;
		/// redraws and LateUpdate read them.
		/// </summary>
		private int _maxDamagePrediction;
		private int _averageDamagePrediction;
		private int _armorShredPrediction;
		private int _killChancePrediction;
		private int _bleedLevelCount;
		private int _poisonLevelCount;
		public DamagePrediction DamagePrediction
		{
			get
			{
				return this._damagePrediction;
			}
			set
			{
				this._damagePrediction = value;
				// The casts truncate toward zero, e.g. a HealthDamageMax of 4.9 becomes 4
				// predicted pips.
				this._maxDamagePrediction = ((value != null) ? ((int)this._damagePrediction.HealthDamageMax) : 0);
				this._averageDamagePrediction = ((value != null) ? ((int)this._damagePrediction.AverageHealthDamage) : 0);
				this._armorShredPrediction = ((value != null) ? ((int)this._damagePrediction.AverageArmorDamage) : 0);
				this.UpdateHealth(this._maxDamagePrediction, this._averageDamagePrediction);
				this.UpdateArmor(this._armorShredPrediction);
				// KillChance is a fraction turned into a whole percentage, e.g. 0.37 becomes 37;
				// any value above zero shows the skull.
				this._killChancePrediction = ((value != null) ? ((int)(this._damagePrediction.KillChance * 100f)) : 0);
				this.UpdateSkullIndicator(this._killChancePrediction);
			}
		}
		public bool ShowingNotifications
		{
			get
			{
				return this.StatusPopup.ShowingNotifications;
			}
		}
		public Color MainColor
		{
			get
			{
				return this.GetFactionColor();
			}
		}
		public void Awake()
		{
			// Reversing makes the last row in the inspector array row 0, so pips fill from that
			// row first.
			this.HealthBarRows = this.HealthBarRows.Reverse<GameObject>().ToArray<GameObject>();
			foreach (GameObject row in this.HealthBarRows)
			{
				foreach (object columnEntry in row.transform)
				{
					Transform column = (Transform)columnEntry;
					this._columns.Add(column.gameObject);
					foreach (object pipEntry in column)
					{
						Transform pip = (Transform)pipEntry;
						this._hitPoints.Add(pip.gameObject.GetComponent<Image>());
					}
				}
			}
			this.ArmorBar.SetActive(false);
			foreach (TacActorHealthbarBodyParts bodyParts in this.BodyPartsGroup)
			{
				bodyParts.gameObject.SetActive(true);
			}
			this.BleedStatusGroup.SetActive(false);
			this.BleedStackStatus.SetActive(false);
			this.PoisonStatusGroup.SetActive(false);
			this.PoisonStackStatus.SetActive(false);
			this.BurnStatusGroup.SetActive(false);
			this.BurnStackStatus.SetActive(false);
		}
		public void Start()
		{
			this._animator = base.GetComponent<Animator>();
			// OnEnable has already run before Start while _animator was still null, so it is
			// called again to push the Selected and Highlighted states into the animator.
			this.OnEnable();
		}
		public override void Init(ActorComponent actor)
		{
			base.Init(actor);
			TacticalActorBase tacticalActorBase = actor as TacticalActorBase;
			if (tacticalActorBase != null)
			{
				this.ClassIconSymbol.SetClassIcons(tacticalActorBase.ClassViewElementDefs);
				this._factionColor = this.GetFactionColor();
				this.ClassIconBackground.color = this._factionColor;
			}
			else
			{
				// Non-tactical actors get no class icons and a transparent icon background.
				this.ClassIconSymbol.SetClassIcons(new ViewElementDef[0]);
				this.ClassIconBackground.color = Color.clear;
			}
			this._status = actor.GetComponent<StatusComponent>();
			if (this._status != null)
			{
				this.Health = this._status.GetStat("Health", null) as StatusStat;
				if (this.Health != null)
				{
					this.Health.StatChangeEvent += this.OnHealthChanged;
				}
				this.WillPoints = this._status.GetStat("WillPoints", null) as StatusStat;
				if (this.WillPoints != null)
				{
					this.WillPoints.StatChangeEvent += this.OnWillPointsChanged;
				}
				this.Armor = this._status.GetStat("Armor", null) as StatusStat;
				// Armor is only read here; armor redraws come from the per-slot armor events below
				// or from a new prediction.
				this._status.OnStatusesChanged += this.OnStatusesChanged;
			}
			this._bodyState = actor.GetComponent<CharacterBodyState>();
			if (this._bodyState != null)
			{
				foreach (ItemSlot itemSlot in this._bodyState.GetHealthSlots())
				{
					itemSlot.GetArmor().StatChangeEvent += this.OnBodyPartArmorChanged;
					itemSlot.GetHealth().StatChangeEvent += this.OnBodyPartHealthChanged;
				}
			}
			if (tacticalActorBase != null)
			{
				tacticalActorBase.FactionChangedEvent += this.OnFactionChanged;
			}
			// The initial draw uses whatever prediction values are already cached.
			this.UpdateBodyPartsDisplay();
			this.UpdateHealth(this._maxDamagePrediction, this._averageDamagePrediction);
			this.UpdateArmor(this._armorShredPrediction);
			this.UpdateStatuses();
			this.UpdateWillPoints();
		}
		public void OnDestroy()
		{
			if (this.Health != null)
			{
				this.Health.StatChangeEvent -= this.OnHealthChanged;
			}
			if (this.WillPoints != null)
			{
				this.WillPoints.StatChangeEvent -= this.OnWillPointsChanged;
			}
			if (this._status != null)
			{
				this._status.OnStatusesChanged -= this.OnStatusesChanged;
			}
			if (this._bodyState != null)
			{
				foreach (ItemSlot itemSlot in this._bodyState.GetHealthSlots())
				{
					itemSlot.GetArmor().StatChangeEvent -= this.OnBodyPartArmorChanged;
					itemSlot.GetHealth().StatChangeEvent -= this.OnBodyPartHealthChanged;
				}
			}
			TacticalActorBase tacticalActorBase = this.Actor as TacticalActorBase;
			if (tacticalActorBase != null)
			{
				tacticalActorBase.FactionChangedEvent -= this.OnFactionChanged;
			}
		}
		private Color GetFactionColor()
		{
			TacticalActorBase tacticalActorBase = this.Actor as TacticalActorBase;
			if (tacticalActorBase != null)
			{
				// First throws if FactionColors has no entry for the actor's current faction def.
				return this.FactionColors.First((FactionColor fc) => fc.FactionDef == tacticalActorBase.TacticalFaction.Faction.FactionDef).Color;
			}
			return Color.clear;
		}
		public void OnFactionChanged(TacticalFaction oldFaction, TacticalFaction newFaction)
		{
			this._factionColor = this.GetFactionColor();
			this.UpdateHealth(this._maxDamagePrediction, this._averageDamagePrediction);
		}
		public void AddNotificationMessage(string messageId, Sprite icon = null, string text = null, int? val = null)
		{
			// Selection is forced on while the popup entry is added, and the earlier state is
			// restored afterwards.
			bool selected = this._selected;
			base.SetSelected(true);
			// An unknown messageId only logs an error and adds no entry.
			TacActorHealthbarPopupInfo popupInfo = this.PopupsDef.PopupInfos.FirstOrDefault((TacActorHealthbarPopupInfo ppi) => ppi.MessageId == messageId);
			if (popupInfo == null)
			{
				Debug.LogError("Cannot find status popup message named " + messageId + " in def " + this.PopupsDef);
			}
			else
			{
				this.StatusPopup.AddEntry(popupInfo, icon, text, val);
			}
			base.SetSelected(selected);
		}
		private void OnBodyPartHealthChanged(BaseStat stat, StatChangeType change, float prevvalue, float unclampedvalue)
		{
			this.UpdateBodyPartsDisplay();
		}
		private void OnBodyPartArmorChanged(BaseStat stat, StatChangeType change, float prevvalue, float unclampedvalue)
		{
			this.UpdateArmor(this._armorShredPrediction);
		}
		private void OnWillPointsChanged(BaseStat stat, StatChangeType change, float prevValue, float unclampedValue)
		{
			this.UpdateWillPoints();
		}
		private void OnHealthChanged(BaseStat stat, StatChangeType change, float prevValue, float unclampedValue)
		{
			this.UpdateHealth(this._maxDamagePrediction, this._averageDamagePrediction);
		}
		private void OnStatusesChanged()
		{
			this.UpdateStatuses();
		}
		private void UpdateStatuses()
		{
			if (this._status == null)
			{
				return;
			}
			IList<Status> statuses = this._status.Statuses;
			// Each static icon is shown when any current status's effect name equals the icon
			// GameObject's name.
			for (int i = 0; i < this.StaticStatusIcons.Length; i++)
			{
				GameObject statusIcon = this.StaticStatusIcons[i];
				statusIcon.SetActive(false);
				for (int j = 0; j < statuses.Count; j++)
				{
					if (statuses[j].Def.EffectName == statusIcon.name)
					{
						statusIcon.SetActive(true);
					}
				}
			}
		}
		private void OnEnable()
		{
			if (this._animator != null)
			{
				this._animator.SetBool("Selected", this._selected);
				this._animator.SetBool("Highlighted", this._highlighted);
				// Advancing the animator by half a second lets the new bool values take effect at
				// once instead of on a later frame.
				this._animator.Update(0.5f);
			}
		}
		protected override void UpdateVisible(bool visible)
		{
			float healthValue = (this.Health != null) ? this.Health.Value.EndValue : 0f;
			// A bar whose actor's health end value is zero or less stays hidden, whatever
			// visibility was asked for.
			visible = (visible && healthValue > 0f);
			if (this._animator != null && base.gameObject.activeInHierarchy)
			{
				this._animator.SetBool("Hidden", !visible);
			}
		}
		protected override void UpdateSelected(bool selected)
		{
			base.UpdateSelected(selected);
			Action setSelected = delegate()
			{
				if (this._animator != null && base.gameObject.activeInHierarchy)
				{
					this._animator.SetBool("Selected", this._selected);
				}
			};
			// On deselection the Selected bool is set only after the popups clear. The closure
			// reads _selected at that moment, so a reselect in the meantime wins.
			if (!selected)
			{
				this.StatusPopup.WaitForClear(delegate()
				{
					setSelected();
				});
				return;
			}
			setSelected();
		}
		protected override void UpdateHighlighted(bool highlighted)
		{
			base.UpdateHighlighted(highlighted);
			if (this._animator != null && base.gameObject.activeInHierarchy)
			{
				this._animator.SetBool("Highlighted", highlighted);
			}
		}
		private void LateUpdate()
		{
			// Predicted pips span from the capped health minus the capped max damage up to the
			// capped health. The part beyond the average damage keeps the faction color and blinks
			// its overlay child, and the rest fades between faction color and white.
			if (this._maxDamagePrediction > 0)
			{
				int healthPips = Global.ClampHigh((this.Health != null) ? this.Health.IntValue : 0, this._hitPoints.Count);
				int predictedPips = Global.ClampHigh(this._maxDamagePrediction, healthPips);
				// A triangle wave: Time.time*4 mod 2 is folded above 1, so the value goes 0 to 1
				// to 0 every half second, e.g. t = 0.375 gives 1.5, which folds to 0.5.
				float blink = Time.time * 4f % 2f;
				if (blink > 1f)
				{
					blink = 1f - (blink - 1f);
				}
				int i = healthPips - predictedPips;
				int pipEnd = healthPips;
				while (i < pipEnd)
				{
					// With health 10, max 4 and average 2, pips 6 and 7 blink their overlay, and
					// pips 8 and 9 flash toward white.
					if (healthPips - this._maxDamagePrediction <= i && i < healthPips - this._averageDamagePrediction)
					{
						this._hitPoints[i].color = this._factionColor;
						Image overlay = this._hitPoints[i].gameObject.transform.GetChild(0).gameObject.GetComponent<Image>();
						Color overlayColor = overlay.color;
						overlayColor = new Color(overlayColor.r, overlayColor.g, overlayColor.b, blink);
						overlay.color = overlayColor;
					}
					else
					{
						this._hitPoints[i].color = Color.Lerp(this._factionColor, Color.white, blink);
					}
					i++;
				}
			}
			if (this._armorShredPrediction > 0)
			{
				int armorPips;
				int maxArmorPips;
				this.GetTotalArmor(out armorPips, out maxArmorPips);
				armorPips = Global.ClampHigh(armorPips, this.ArmorBarGroup.Length);
				// Armor uses the same scheme: the last shred-predicted pips of the averaged armor
				// fade between the taken color and white.
				int predictedArmorPips = Global.ClampHigh(this._armorShredPrediction, armorPips);
				float armorBlink = Time.time * 4f % 2f;
				if (armorBlink > 1f)
				{
					armorBlink = 1f - (armorBlink - 1f);
				}
				for (int j = armorPips - predictedArmorPips; j < armorPips; j++)
				{
					this.ArmorBarGroup[j].color = Color.Lerp(this.ArmourPointTakenColor, Color.white, armorBlink);
				}
			}
			if (this._killChancePrediction > 0 && this.SkullIndicator.isActiveAndEnabled)
			{
				this.TestKillChancePercentage = this._killChancePrediction;
				// A nonzero test coefficient overrides its curve; the values used are copied back
				// into the Test fields so they can be seen in the inspector.
				float skullSpeed = (this.TestSpeedCoef == 0) ? this.SkullIndicatorSpeedCoef.Evaluate((float)this._killChancePrediction) : this.TestSpeedCoef;
				float skullIntensity = (this.TestIntensityCoef == 0) ? this.SkullIndicatorIntensityCoef.Evaluate((float)this._killChancePrediction) : this.TestIntensityCoef;
				// Alpha ramps with time modulo the intensity, and anything past 1 is folded back
				// down the same way as the pip blink.
				float skullAlpha = Time.time * skullSpeed % skullIntensity;
				this.TestSpeedEvaluate = skullSpeed;
				this.TestSpeedIntensity = skullIntensity;
				if (skullAlpha > 1f)
				{
					skullAlpha = 1f - (skullAlpha - 1f);
				}
				Color skullColor = this.SkullIndicator.color;
				skullColor = new Color(skullColor.r, skullColor.g, skullColor.b, skullAlpha);
				this.SkullIndicator.color = skullColor;
			}
			// With no statuses the stored levels reset to zero and every bleed, poison and burn
			// group is hidden.
			if (this._status == null || this._status.Statuses.Count <= 0)
			{
				this._bleedLevelCount = 0;
				this._poisonLevelCount = 0;
				this.BleedStatusGroup.gameObject.SetActive(false);
				this.BleedStackStatus.gameObject.SetActive(false);
				this.PoisonStatusGroup.gameObject.SetActive(false);
				this.PoisonStackStatus.gameObject.SetActive(false);
				this.BurnStatusGroup.gameObject.SetActive(false);
				this.BurnStackStatus.gameObject.SetActive(false);
				return;
			}
			this.StatusGroupParent.SetActive(true);
			// The previous levels are kept so the icons are rebuilt only when a level actually
			// changes.
			int bleedLevelCount = this._bleedLevelCount;
			int poisonLevelCount = this._poisonLevelCount;
			this._bleedLevelCount = 0;
			this._poisonLevelCount = 0;
			// Each match overwrites the level, so the last BleedStatus sets the bleed level, and
			// the last other DamageOverTimeStatus sets the poison level from its IntValue.
			foreach (Status status in this._status.Statuses)
			{
				if (status is BleedStatus)
				{
					BleedStatus bleedStatus = (BleedStatus)status;
					if (bleedStatus.GetBleedLevel() != this._bleedLevelCount)
					{
						this._bleedLevelCount = bleedStatus.GetBleedLevel();
					}
				}
				else if (status is DamageOverTimeStatus)
				{
					DamageOverTimeStatus damageOverTimeStatus = (DamageOverTimeStatus)status;
					if (damageOverTimeStatus.IntValue != this._poisonLevelCount)
					{
						this._poisonLevelCount = damageOverTimeStatus.IntValue;
					}
				}
			}
			if (this._bleedLevelCount != bleedLevelCount)
			{
				this.UpdateStatusIcons(this._bleedLevelCount, this.BleedStackCount, this.BleedStatusGroup, this.BleedStackStatus);
			}
			if (this._poisonLevelCount != poisonLevelCount)
			{
				this.UpdateStatusIcons(this._poisonLevelCount, this.PoisonStackCount, this.PoisonStatusGroup, this.PoisonStackStatus);
			}
		}
		private void UpdateStatusIcons(int statusLevel, Text statusCounter, GameObject statusGroup, GameObject stackStatus)
		{
			// A level of zero or less hides the group, the stack display and the whole status
			// parent.
			if (statusLevel <= 0)
			{
				statusGroup.gameObject.SetActive(false);
				stackStatus.gameObject.SetActive(false);
				this.StatusGroupParent.SetActive(false);
				return;
			}
			// Levels 1 to 4 show that many child icons, e.g. level 3 activates children 0 to 2.
			// Level 5 and above switches to the counter, e.g. "x7".
			if (statusLevel < 5)
			{
				stackStatus.gameObject.SetActive(false);
				statusGroup.gameObject.SetActive(true);
				for (byte childIndex = 0; childIndex < statusGroup.transform.childCount; childIndex += 1)
				{
					statusGroup.transform.GetChild((int)childIndex).gameObject.SetActive(childIndex <= statusLevel - 1);
				}
				return;
			}
			statusGroup.SetActive(false);
			stackStatus.gameObject.SetActive(true);
			statusCounter.text = string.Format("x{0}", statusLevel);
		}
		private void UpdateHealth(int maxDamagePrediction, int minDamagePrediction)
		{
			int currentHealth = (this.Health != null) ? this.Health.IntValue : 0;
			int maxHealth = (this.Health != null) ? this.Health.IntMax : 0;
			// These counts take the pips as spread evenly. For example, 40 pips, 2 rows and 8
			// columns give 20 per row and 5 per column; with a max health of 23, both rows and
			// columns 0 to 4 are shown.
			int pipsPerRow = this._hitPoints.Count / this.HealthBarRows.Length;
			int pipsPerColumn = this._hitPoints.Count / this._columns.Count;
			int i = 0;
			int rowCount = this.HealthBarRows.Length;
			while (i < rowCount)
			{
				// Row 0 and column 0 are shown whenever max health is nonzero. Later ones are
				// shown only when their first pip index is below max health.
				this.HealthBarRows[i].SetActive((i == 0) ? (maxHealth != 0) : (i * pipsPerRow < maxHealth));
				i++;
			}
			int j = 0;
			int columnCount = this._columns.Count;
			while (j < columnCount)
			{
				this._columns[j].SetActive((j == 0) ? (maxHealth != 0) : (j * pipsPerColumn < maxHealth));
				j++;
			}
			int k = 0;
			int pipCount = this._hitPoints.Count;
			while (k < pipCount)
			{
				// The overlay child is reset on every pip and turned back on only for the pips
				// between the max and average predicted damage.
				this._hitPoints[k].gameObject.transform.GetChild(0).gameObject.SetActive(false);
				bool pipShown = k < maxHealth;
				this._hitPoints[k].gameObject.SetActive(pipShown);
				if (pipShown)
				{
					Color color;
					// With current health 10, max 4 and min 2: pips 0 to 5 get the faction color,
					// 6 to 9 the prediction color with overlays on 6 and 7, and pips from 10 up to
					// max health the taken color.
					if (k < currentHealth)
					{
						if (k >= currentHealth - maxDamagePrediction)
						{
							color = this.HitPointPredictionColor;
							if (currentHealth - maxDamagePrediction <= k && k < currentHealth - minDamagePrediction)
							{
								this._hitPoints[k].gameObject.transform.GetChild(0).gameObject.SetActive(true);
							}
						}
						else
						{
							color = this._factionColor;
						}
					}
					else
					{
						color = this.HitPointTakenColor;
					}
					this._hitPoints[k].color = color;
				}
				k++;
			}
		}
		private void UpdateSkullIndicator(int killChance)
		{
			this.SkullIndicator.gameObject.SetActive(killChance > 0);
		}
		/// <summary>
		/// With a body state, armor is the rounded average over the health slots, with current
		/// capped at max. For example, slots at 10/20 and 15/20 give max 20 and current 12, since
		/// RoundToInt rounds 12.5 to even. Without a body state the Armor stat is used, and with
		/// neither both values stay zero.
		/// </summary>
		private void GetTotalArmor(out int armorPoints, out int maxArmorPoints)
		{
			armorPoints = (maxArmorPoints = 0);
			if (this._bodyState != null)
			{
				int slotCount = 0;
				foreach (ItemSlot itemSlot in this._bodyState.GetHealthSlots())
				{
					StatusStat armor = itemSlot.GetArmor();
					armorPoints += armor.IntValue;
					maxArmorPoints += armor.IntMax;
					slotCount++;
				}
				maxArmorPoints = Mathf.RoundToInt((float)maxArmorPoints / slotCount);
				armorPoints = Mathf.RoundToInt((float)armorPoints / slotCount);
				armorPoints = Global.ClampHigh(armorPoints, maxArmorPoints);
				return;
			}
			if (this.Armor != null)
			{
				armorPoints = this.Armor.IntValue;
				maxArmorPoints = this.Armor.IntMax;
			}
		}
		private void UpdateArmor(int armorShredPrediction)
		{
			int armorPoints;
			int maxArmorPoints;
			this.GetTotalArmor(out armorPoints, out maxArmorPoints);
			// When there is no maximum armor the whole armor bar is hidden.
			if (maxArmorPoints <= 0)
			{
				this.ArmorBar.SetActive(false);
				return;
			}
			this.ArmorBar.SetActive(true);
			int i = 0;
			int barCount = this.ArmorBarGroup.Length;
			while (i < barCount)
			{
				bool pipShown = i < maxArmorPoints;
				this.ArmorBarGroup[i].gameObject.SetActive(pipShown);
				if (pipShown)
				{
					Color color;
					if (i < armorPoints)
					{
						// The last armorShredPrediction pips of current armor take the prediction
						// color, e.g. armor 6 and shred 2 mark pips 4 and 5.
						if (i >= armorPoints - armorShredPrediction)
						{
							color = this.ArmourPointPredictionColor;
						}
						else
						{
							color = this.ArmourPointColor;
						}
					}
					else
					{
						color = this.ArmourPointTakenColor;
					}
					this.ArmorBarGroup[i].color = color;
				}
				i++;
			}
		}
		private void UpdateWillPoints()
		{
			int willPower = (this.WillPoints != null) ? this.WillPoints.IntValue : 0;
			this.WillPowerText.text = willPower.ToString();
		}
		private void UpdateBodyPartsDisplay()
		{
			if (this._bodyState == null)
			{
				return;
			}
			// Picks the body-part view whose addons manager def matches the actor's; with no match
			// nothing is drawn.
			TacActorHealthbarBodyParts bodyParts = this.BodyPartsGroup.FirstOrDefault((TacActorHealthbarBodyParts bpp) => bpp.CharacterAddonsManagerDef == this._bodyState.CharacterAddonsManagerDef);
			if (bodyParts != null)
			{
				bodyParts.SetBodyParts(this._bodyState.GetHealthSlots());
			}
		}
		public override void SetUITrackerVisible(bool visible)
		{
			TacticalActorBase tacticalActorBase = this.Actor as TacticalActorBase;
			// Tactical actors not revealed to the viewer stay hidden; other actors follow the
			// requested visibility.
			visible = (visible && (tacticalActorBase == null || tacticalActorBase.IsRevealedToViewer));
			this.SetVisible(visible);
		}
	}
}
