/*
 * Shows one skill slot of an ability track as an icon with locked and available overlays. It
 * drives an Animator and the icon tint from state flags that SetSkill or SetDualClassEntry store
 * through SetSkillState. Pointer enter, exit and click are forwarded through the public Action
 * fields, and the click passes this element along. Order matters: SetSkillState calls SetAnimator,
 * which clears the pressed latch, so SetPressed has to come after the slot is filled.
 */
using System;
using Base.UI;
using PhoenixPoint.Common.Entities.Characters;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers
{
	public class AbilityTrackSkillEntryElement : MonoBehaviour
	{
		public Color KnownSkillColor => Colors.PrimaryUIColor;

		public Color UnknownSkillColor => Colors.SecondaryUIColor;

		public Color LockedSkillColor => Colors.WarningUIColor;

		private void Awake()
		{
			_animator = GetComponent<Animator>();
		}

		private void OnEnable()
		{
			// Re-pushes the stored flags to the Animator whenever the object is enabled.
			SetAnimator();
		}

		public void SetSkill(AbilityTrackSource source, AbilityTrackSlot trackSlot, Sprite icon, bool isLocked, bool isAvailable, bool isBuyable)
		{
			SkillIcon.gameObject.SetActive(value: true);
			SkillIcon.sprite = icon;
			TrackSource = source;
			TrackSlot = trackSlot;
			SetSkillState(isLocked, isAvailable, isBuyable);
		}

		public void SetTooltip(LocalizedTextBind text)
		{
			if (text == null)
			{
				Tooltip.enabled = false;
				return;
			}
			Tooltip.TipKey = text;
			if (!Tooltip.isActiveAndEnabled)
			{
				Tooltip.enabled = true;
			}
		}

		public void SetDualClassEntry(Sprite icon, bool isLocked, bool isAvailable, bool isBuyable)
		{
			SkillIcon.gameObject.SetActive(value: true);
			SkillIcon.sprite = icon;
			IsDualClassSlot = true;
			TrackSlot = null;
			SetSkillState(isLocked, isAvailable, isBuyable);
		}

		/// <summary>
		/// Hides the icon and overlays and disables the button; the flags, TrackSource and
		/// IsDualClassSlot are left as they were.
		/// </summary>
		public void SetEmpty()
		{
			SkillIcon.gameObject.SetActive(value: false);
			Locked.gameObject.SetActive(value: false);
			Available.gameObject.SetActive(value: false);
			TrackSlot = null;
			GetComponent<Button>().interactable = false;
		}

		public void OnPointerEnter()
		{
			TrackSlotPointerEnter?.Invoke(TrackSlot, IsDualClassSlot);
			_animator.SetBool("IsHighlighted", true);
		}

		public void OnPointerExit()
		{
			// While the slot is latched by SetPressed, leaving it keeps the highlight and raises
			// no exit callback.
			if (_keepPressed)
			{
				_animator.SetBool("IsHighlighted", true);
				return;
			}
			TrackSlotPointerExit?.Invoke();
			_animator.SetBool("IsHighlighted", false);
		}

		public void OnPointerClick()
		{
			// Only buyable slots respond; passing this lets the listener latch the slot with
			// SetPressed.
			if (IsBuyableSkill)
			{
				TrackSlotPointerClick?.Invoke(this, TrackSource, TrackSlot, IsDualClassSlot);
				_animator.SetTrigger("Pressed");
			}
		}

		private void SetSkillState(bool isLocked, bool isAvailable, bool isBuyable)
		{
			// The available marker needs both isAvailable and isBuyable, while KnownSkill holds
			// only when all three flags are false.
			Locked.gameObject.SetActive(isLocked);
			Available.gameObject.SetActive(isAvailable && isBuyable);
			KnownSkill = !isLocked && !isAvailable && !isBuyable;
			LockedSkill = isLocked;
			AvailableSkill = isAvailable;
			IsBuyableSkill = isBuyable;
			SetAnimator();
			GetComponent<Button>().interactable = true;
			SetIconColor();
		}

		public void SetPressed()
		{
			_keepPressed = true;
			SetIconColor();
		}

		private void SetIconColor()
		{
			// The pressed latch outranks every state; if no flag matches, as with a slot that is
			// buyable but neither available nor locked, the tint is left unchanged.
			if (_keepPressed)
			{
				SkillIcon.color = Colors.SecondaryUIColor;
			}
			else if (LockedSkill)
			{
				SkillIcon.color = Colors.WarningUIColor;
			}
			else if (AvailableSkill)
			{
				SkillIcon.color = Colors.SecondaryUIColor;
			}
			else if (KnownSkill)
			{
				SkillIcon.color = Colors.PrimaryUIColor;
			}
		}

		private void SetAnimator()
		{
			_animator.SetBool("IsSkillKnown", KnownSkill);
			_animator.SetBool("IsSkillAvailable", AvailableSkill);
			_animator.SetBool("IsSkillLocked", LockedSkill);
			_animator.SetBool("IsHighlighted", false);
			_keepPressed = false;
		}

		private void LateUpdate()
		{
			if (AvailableSkill && Available.gameObject.activeSelf)
			{
				// Builds a one-second triangle wave in [0,1]: at time 0.3 the sawtooth value 0.6
				// is kept, and at 0.8 the value 1.6 folds to 0.4, so the marker fades from
				// PhoenixColor to white and back each second.
				float pulse = Time.time * 2f % 2f;
				if (pulse > 1f)
				{
					pulse = 1f - (pulse - 1f);
				}
				Available.color = Color.Lerp(PhoenixColor, Color.white, pulse);
			}
		}

		[LinkableUIAsset]
		public Image SkillIcon;

		[LinkableUIAsset]
		public Image Locked;

		[LinkableUIAsset]
		public Image Available;

		[LinkableUIAsset]
		public UITooltipText Tooltip;

		[Tooltip("Primary is known, Secondary is unknown, Locked is warning")]
		public UIColorsDef Colors;

		public Action<AbilityTrackSlot, bool> TrackSlotPointerEnter;

		public Action TrackSlotPointerExit;

		public Action<AbilityTrackSkillEntryElement, AbilityTrackSource, AbilityTrackSlot, bool> TrackSlotPointerClick;

		public Color PhoenixColor;

		public AbilityTrackSlot TrackSlot;

		public AbilityTrackSource TrackSource;

		public bool IsDualClassSlot;

		public bool KnownSkill;

		public bool AvailableSkill;

		public bool LockedSkill;

		public bool IsBuyableSkill;

		private Animator _animator;

		private bool _keepPressed;
	}
}
