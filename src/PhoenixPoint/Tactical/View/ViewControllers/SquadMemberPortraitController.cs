/*
 * Fills a squad member's portrait card in the tactical view with the soldier's slot data, a
 * class-name tooltip, portrait art, health or death overlays and a bar of passive abilities.
 * SetActor stores the actor in SelectedSoldierSlot, and the Actor property reads it back from
 * there. For that reason SetSoldierPortrait, which checks whether the actor is alive and reads its
 * health ratio, needs SetActor to be called first. The portrait itself comes either from a
 * rendered texture or from a sprite, and every image in each PortraitImages array is set the same
 * way.
 */
using System;
using System.Collections.Generic;
using Base.UI;
using Base.UI.Tweens;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewControllers
{
	public class SquadMemberPortraitController : MonoBehaviour
	{
		/// <summary>
		/// Null when the slot's soldier is not a TacticalActor.
		/// </summary>
		public TacticalActor Actor
		{
			get
			{
				return this.SelectedSoldierSlot.Soldier as TacticalActor;
			}
		}

		public void SetActor(TacticalActor actor)
		{
			this.SelectedSoldierSlot.SetSoldierData(actor);
			List<string> classNames = new List<string>();
			foreach (ViewElementDef viewElementDef in actor.ClassViewElementDefs)
			{
				classNames.Add(viewElementDef.DisplayName2.Localize(null));
			}
			// The string "\\" is one backslash, so class names "A" and "B" give the tooltip "A\B".
			this.SelectedSoldierClassTooltip.TipText = string.Join("\\", classNames);
			this.SetPassiveAbilitiesBar(actor);
		}

		public void SetSoldierPortrait(SquadMemberScrollerController.PortraitSprites portraitSprites)
		{
			UnityEngine.UI.Image[] background = this.SoldierPortraitImages.Background;
			foreach (UnityEngine.UI.Image image in background)
			{
				image.sprite = portraitSprites.Background;
			}
			this.UpdatePortrait(portraitSprites);
			UnityEngine.UI.Image[] foreground = this.SoldierPortraitImages.Foreground;
			foreach (UnityEngine.UI.Image foregroundImage in foreground)
			{
				// Each foreground starts cleared, so a dead-then-revived or healed actor doesn't
				// keep an old overlay.
				BasicTween tween = foregroundImage.GetComponent<BasicTween>();
				foregroundImage.sprite = null;
				foregroundImage.color = Color.clear;
				if (this.Actor.IsAlive)
				{
					if (!(tween == null))
					{
						// The low-health sprite and its tween are used only when the foreground
						// image has a BasicTween and Utl.LesserThan reports the health ratio below
						// LowHealthRatio. With the default 0.5, a ratio of 0.3 takes this branch
						// and 0.8 stops the tween. An alive actor on an image with no tween keeps
						// the cleared foreground.
						if (Utl.LesserThan(this.Actor.Health.Ratio, this.LowHealthRatio, 1E-05f))
						{
							foregroundImage.sprite = this.LowHealthSprite;
							tween.StartTween();
						}
						else
						{
							tween.StopTween();
						}
					}
				}
				else
				{
					// Dead actors always get the death sprite and color, whether or not the image
					// has a tween.
					if (tween != null)
					{
						tween.StopTween();
					}
					foregroundImage.sprite = this.DeathSprite;
					foregroundImage.color = this.DeathColor;
				}
			}
		}

		/// <summary>
		/// A rendered texture takes priority: the raw images show it and the sprite images are
		/// hidden. Without one, the raw images are hidden and the sprite images show Portrait,
		/// falling back to Static when Portrait is null.
		/// </summary>
		public void UpdatePortrait(SquadMemberScrollerController.PortraitSprites portraitSprites)
		{
			if (portraitSprites.RenderedPortrait != null)
			{
				foreach (UnityEngine.UI.RawImage rawImage in this.SoldierPortraitImages.RenderedPortrait)
				{
					rawImage.gameObject.SetActive(true);
					rawImage.texture = portraitSprites.RenderedPortrait;
				}
				foreach (UnityEngine.UI.Image image in this.SoldierPortraitImages.Portrait)
				{
					image.gameObject.SetActive(false);
				}
				return;
			}
			foreach (UnityEngine.UI.RawImage portraitRawImage in this.SoldierPortraitImages.RenderedPortrait)
			{
				portraitRawImage.gameObject.SetActive(false);
			}
			foreach (UnityEngine.UI.Image portraitImage in this.SoldierPortraitImages.Portrait)
			{
				if (portraitSprites.Portrait != null)
				{
					portraitImage.sprite = portraitSprites.Portrait;
				}
				else
				{
					portraitImage.sprite = portraitSprites.Static;
				}
				portraitImage.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// The actor argument is not used; the call only raises OnPortraitClicked, and does nothing
		/// when no handler is set.
		/// </summary>
		public void OnActorSelected(ICommonActor actor)
		{
			Action onPortraitClicked = this.OnPortraitClicked;
			if (onPortraitClicked == null)
			{
				return;
			}
			onPortraitClicked();
		}

		/// <summary>
		/// _uniqueAbilities is reused between calls and cleared first, so it only holds the current
		/// actor's entries. Abilities that share a ViewElementDef produce a single entry. The
		/// filtered list, the entry prefab and SetPassiveAbilityElement are then passed to
		/// UIUtil.EnsureActiveComponentsInContainer for the PassiveTraits container.
		/// </summary>
		private void SetPassiveAbilitiesBar(TacticalActor actor)
		{
			this._uniqueAbilities.Clear();
			foreach (TacticalAbility tacticalAbility in actor.GetAbilities<TacticalAbility>())
			{
				ViewElementDef viewElementDef = tacticalAbility.TacticalAbilityDef.ViewElementDef;
				if (!this._uniqueAbilities.Contains(viewElementDef) && this.ShouldShowAbility(tacticalAbility))
				{
					this._uniqueAbilities.Add(viewElementDef);
				}
			}
			UIUtil.EnsureActiveComponentsInContainer<PortraitPassiveAbilitiesEntry, ViewElementDef>(this.PassiveTraits, this.PassiveAbilityEntryPrefab, this._uniqueAbilities, new Action<PortraitPassiveAbilitiesEntry, ViewElementDef>(this.SetPassiveAbilityElement));
		}

		private void SetPassiveAbilityElement(PortraitPassiveAbilitiesEntry entry, ViewElementDef viewDef)
		{
			entry.SetPassiveEntry(viewDef.SmallIcon, viewDef.Description.Localize(null));
		}

		/// <summary>
		/// Only passive abilities are shown. An ability is rejected if its definition is Active, if
		/// it has no view definition, if it has no small icon, if its localized description is
		/// empty, or if it is flagged HideFromPassives.
		/// </summary>
		private bool ShouldShowAbility(TacticalAbility ability)
		{
			if (ability.TacticalAbilityDef.Active)
			{
				return false;
			}
			TacticalAbilityViewElementDef viewElementDef = ability.TacticalAbilityDef.ViewElementDef;
			if (viewElementDef == null)
			{
				return false;
			}
			if (viewElementDef.SmallIcon == null || string.IsNullOrEmpty(viewElementDef.Description.Localize(null)))
			{
				return false;
			}
			return !viewElementDef.HideFromPassives;
		}

		/// <summary>
		/// Health-ratio threshold below which the low-health foreground and its tween are shown.
		/// </summary>
		public float LowHealthRatio = 0.5f;

		[LinkableUIAsset]
		public Transform PassiveTraits;

		[LinkableUIAsset]
		public SoldierSlotController SelectedSoldierSlot;

		public UITooltipText SelectedSoldierClassTooltip;

		public Action OnPortraitClicked;

		public PortraitPassiveAbilitiesEntry PassiveAbilityEntryPrefab;

		public SquadMemberPortraitController.PortraitImages SoldierPortraitImages;

		public Color DeathColor;

		public Sprite LowHealthSprite;

		public Sprite DeathSprite;

		private readonly List<ViewElementDef> _uniqueAbilities = new List<ViewElementDef>();

		/// <summary>
		/// Holds arrays so that several images per layer can be kept in sync; each method writes
		/// the same value to every element of an array.
		/// </summary>
		[Serializable]
		public class PortraitImages
		{
			public UnityEngine.UI.Image[] Background;

			public UnityEngine.UI.Image[] Portrait;

			public UnityEngine.UI.RawImage[] RenderedPortrait;

			public UnityEngine.UI.Image[] Foreground;
		}
	}
}
