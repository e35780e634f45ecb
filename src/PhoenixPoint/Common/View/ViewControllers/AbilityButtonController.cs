/*
 * Drives one ability button in the tactical UI. SetButton fills in the icon and the hotkey label,
 * and copies the ability's active flag onto the wrapped PhoenixGeneralButton. ShowGamepadHotkeys
 * and ShowKeyboardHotkeys switch which hint glyphs are visible. Hover events from the button are
 * passed on, together with the assigned Ability, to listeners of OnAbilityButtonHover. SetButton
 * reads and may rewrite KeyboardShortcutHotkey, so that field should be set before SetButton is
 * called.
 */
using System;
using Base.Audio;
using Base.Entities.Abilities;
using Base.UI;
using Base.UI.Tweens;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.View;
using PhoenixPoint.Tactical.View.ViewStates;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewControllers;

public class AbilityButtonController : MonoBehaviour
{
    [Header("Linkable objects")]
    [LinkableUIAsset]
    public PhoenixGeneralButton Button;

    [LinkableUIAsset]
    public GameObject WillpointPriceGroup;

    [LinkableUIAsset]
    public Text WillpointPriceText;

    [LinkableUIAsset]
    public Text HotkeyText;

    [LinkableUIAsset]
    public GameObject Gamepad_Button;

    [LinkableUIAsset]
    public GameObject Gamepad_StandBy_Button;

    [LinkableUIAsset]
    public GameObject Highlight;

    public string KeyboardShortcutHotkey;

    [LinkableUIAsset]
    public Image ActiveIdleIcon;

    [LinkableUIAsset]
    public BasicTween FlashTween;

    public Text AbilityTitleText;

    public bool IsAbilityActive;

    public bool IsPressedButton;

    public Ability Ability;

    /// <summary>
    /// Looks up the component on every access instead of caching it, so each use searches the child
    /// hierarchy again.
    /// </summary>
    public UIActionPoints ActionPoints => GetComponentInChildren<UIActionPoints>();

    private bool _abilityEnabled;

    public event Action<Ability, bool> OnAbilityButtonHover;

    private void Awake()
    {
        // Hover forwarding only starts once Awake has subscribed here.
        Button.PointerHover += OnPointerHover;
    }

    /// <summary>
    /// Hides both the willpoint cost group and the action point display.
    /// </summary>
    public void EnterGeoAbilityButton()
    {
        WillpointPriceGroup.SetActive(value: false);
        ActionPoints.gameObject.SetActive(value: false);
    }

    public void OnPointerHover(bool isHover)
    {
        // A hover on a button with no ability assigned raises no event.
        if (Ability == null)
        {
            return;
        }
        this.OnAbilityButtonHover?.Invoke(Ability, isHover);
    }

    public void SetButton(Sprite abilityIcon, bool abilityActive)
    {
        ActiveIdleIcon.sprite = abilityIcon;
        // The label's parent container is hidden when there is no shortcut text.
        HotkeyText.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(KeyboardShortcutHotkey));
        // "space" is shortened so the label reads "SPC". The field itself is rewritten, so later
        // calls see "spc".
        if (KeyboardShortcutHotkey == "space")
        {
            KeyboardShortcutHotkey = "spc";
        }
        HotkeyText.text = KeyboardShortcutHotkey.ToUpper();
        IsAbilityActive = abilityActive;
        Button.IsEnabled = abilityActive;
        // Selection comes from IsPressedButton, not from the ability flag. ResetButtonAnimations
        // runs last so the visuals match both new states.
        Button.IsSelected = IsPressedButton;
        Button.ResetButtonAnimations();
    }
    

    public void ShowGamepadHotkeys()
    {
        // The gamepad glyph is shown only for overwatch abilities.
        Gamepad_Button.SetActive(Ability is OverwatchAbility);

        Gamepad_StandBy_Button.SetActive(false);
        // The stand-by glyph is shown only when the ability's def is the same object as the shared
        // StandByAbility def. Every other ability leaves it hidden.
        if (Ability is ApplyStatusAbility applyStatusAbility)
        {
            var standByAbility = CommonHelpers.GetSharedGameTags().StandByAbility;
            if (applyStatusAbility.ApplyStatusAbilityDef == standByAbility)
            {
                Gamepad_StandBy_Button.SetActive(true);
            }
        }

        // In gamepad mode the keyboard label is always hidden.
        HotkeyText.transform.parent.gameObject.SetActive(false);
    }

    public void ShowKeyboardHotkeys()
    {
        Gamepad_Button.SetActive(false);
        Gamepad_StandBy_Button.SetActive(false);
        // Uses the same empty-shortcut rule as SetButton to decide whether the keyboard label
        // shows.
        HotkeyText.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(KeyboardShortcutHotkey));

    }

    public void PlayClickSound()
    {
        UIButtonSounds uIButtonSounds = null;
        // No sound plays if the icon's parent is inactive or has no UIButtonSounds component.
        if (ActiveIdleIcon.transform.parent.gameObject.activeSelf)
        {
            uIButtonSounds = ActiveIdleIcon.transform.parent.gameObject.GetComponent<UIButtonSounds>();
        }
        if (uIButtonSounds != null)
        {
            uIButtonSounds.OnPointerClick();
        }

    }
}
