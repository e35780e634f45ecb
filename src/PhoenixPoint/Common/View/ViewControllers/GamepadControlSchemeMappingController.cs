/*
 * Shows the action bound to each gamepad control. SetScheme takes a GamepadControlSchemeKeysDef
 * and writes the localized text of each of its eighteen entries into the matching Text field: face
 * buttons, d-pad directions, start and back, thumbsticks and their presses, shoulders and
 * triggers. Each field and the def are dereferenced without checks, so all must be assigned.
 * Calling it again with another def overwrites every label, so switching schemes needs one call.
 */
using Base.UI;
using PhoenixPoint.Common.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewControllers;

public class GamepadControlSchemeMappingController : MonoBehaviour
{
    public Text ButtonAText;

    public Text ButtonBText;

    public Text ButtonXText;

    public Text ButtonYText;

    public Text DpadUpText;

    public Text DpadDownText;

    public Text DpadLeftText;

    public Text DpadRightText;

    public Text ButtonStart;

    public Text ButtonBackText;

    public Text LeftThumbstickPressText;

    public Text LeftThumbstickText;

    public Text RightThumbstickPressText;

    public Text RightThumbstickText;

    public Text LeftShoulderButtonText;

    public Text RightShoulderButtonText;

    public Text LeftTriggerButtonText;

    public Text RightTriggerButtonText;

    /// <summary>
    /// Localization happens once per call, so the labels hold plain strings until SetScheme runs
    /// again.
    /// </summary>
    public void SetScheme(GamepadControlSchemeKeysDef keysDef)
    {
        this.ButtonAText.text = keysDef.ButtonA.Localize();
        this.ButtonBText.text = keysDef.ButtonB.Localize();
        this.ButtonXText.text = keysDef.ButtonX.Localize();
        this.ButtonYText.text = keysDef.ButtonY.Localize();
        this.DpadUpText.text = keysDef.DpadUp.Localize();
        this.DpadDownText.text = keysDef.DpadDown.Localize();
        this.DpadLeftText.text = keysDef.DpadLeft.Localize();
        this.DpadRightText.text = keysDef.DpadRight.Localize();
        this.ButtonStart.text = keysDef.ButtonStart.Localize();
        this.ButtonBackText.text = keysDef.ButtonBack.Localize();
        this.LeftThumbstickPressText.text = keysDef.LeftThumbstickPress.Localize();
        this.LeftThumbstickText.text = keysDef.LeftThumbstick.Localize();
        this.RightThumbstickPressText.text = keysDef.RightThumbstickPress.Localize();
        this.RightThumbstickText.text = keysDef.RightThumbstick.Localize();
        this.LeftShoulderButtonText.text = keysDef.LeftShoulderButton.Localize();
        this.RightShoulderButtonText.text = keysDef.RightShoulderButton.Localize();
        this.LeftTriggerButtonText.text = keysDef.LeftTriggerButton.Localize();
        this.RightTriggerButtonText.text = keysDef.RightTriggerButton.Localize();
    }
}
