/*
 * Binds a navigation pane's buttons by position to the values of the NavigationButtons enum, so
 * Buttons[i] stands for the i-th declared enum value. Clicks are forwarded through OnButtonPress,
 * and SetVisibleButtons shows only the buttons whose flag is in the given mask. Gamepad hint
 * images are toggled, and the end-turn sound is played, on request.
 */
using System;
using Base.UI;
using PhoenixPoint.Common.View.ViewControllers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Base.Eventus;
using Base.Core;

namespace PhoenixPoint.Common.View.ViewModules
{
public class UIModuleNavigation : UIModuleBehavior
{
  public static readonly NavigationButtons CharacterSelectedButtons = NavigationButtons.ShowOptions | NavigationButtons.RotateCameraCntrClockwise | NavigationButtons.RotateCameraClockwise;
  public BaseEventDef EndTurnHotkeySound;
  public Image[] GamepadHints;
  public Button[] Buttons;

  public event Action<NavigationButtons> OnButtonPress;

  private void Awake()
  {
    NavigationButtons[] enumValues = (NavigationButtons[]) Enum.GetValues(typeof (NavigationButtons));
    // The pairing is positional, so the array length must equal the enum's value count or Awake
    // throws.
    if (enumValues.Length != Buttons.Length)
      throw new InvalidOperationException("Buttons on the navigation pane are different number than the NavigationButtons enum values");
    int length = enumValues.Length;
    for (int i = 0; i < length; ++i)
    {
      // Copying the index gives each listener its own value; a lambda that captured the for-loop
      // variable directly would read its final value.
      int capturedI = i;
      this.Buttons[i].onClick.AddListener((UnityAction) (() =>
      {
        Action<NavigationButtons> onButtonPress = this.OnButtonPress;
        if (onButtonPress == null)
          return;
        onButtonPress(enumValues[capturedI]);
      }));
    }
  }

  public void SetVisibleButtons(NavigationButtons buttons)
  {
    NavigationButtons[] enumValues = (NavigationButtons[]) Enum.GetValues(typeof (NavigationButtons));
    int length = enumValues.Length;
    for (int i = 0; i < length; ++i)
      this.Buttons[i].gameObject.SetActive(buttons.HasFlag((System.Enum)enumValues[i]));
  }

  public void PlayEndTurnSound() => GameUtl.Game()?.GetComponent<EventusManager>().PlayEventDirect(this.EndTurnHotkeySound, this);

  public void SwitchButtonInterfaces(bool showGamepadInterface)
  {
    foreach (Image gamepadHint in this.GamepadHints)
      gamepadHint.gameObject.SetActive(showGamepadInterface);
  }
}
}
