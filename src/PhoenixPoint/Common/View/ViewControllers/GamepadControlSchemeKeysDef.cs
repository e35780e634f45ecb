/*
 * A data-only BaseDef asset, created through the Unity asset menu, that holds one localized text
 * binding per gamepad input. Each field is set in the editor, and nothing here computes or checks
 * them.
 */
using Base.Defs;
using Base.UI;
using UnityEngine;

namespace PhoenixPoint.Common.View.ViewControllers
{
	/// <summary>
	/// What each gamepad button, stick and trigger does in one control scheme, as shown in the
	/// gamepad legend.
	/// </summary>
	[CreateAssetMenu(fileName = "GamepadControlSchemeKeysDef", menuName = "Defs/UI/GamepadControlSchemeKeysDef")]
	public class GamepadControlSchemeKeysDef : BaseDef
	{
		public LocalizedTextBind ButtonA;
		public LocalizedTextBind ButtonB;
		public LocalizedTextBind ButtonX;
		public LocalizedTextBind ButtonY;
		public LocalizedTextBind DpadUp;
		public LocalizedTextBind DpadDown;
		public LocalizedTextBind DpadLeft;
		public LocalizedTextBind DpadRight;
		public LocalizedTextBind ButtonStart;
		public LocalizedTextBind ButtonBack;
		/// <summary>
		/// Each thumbstick has two separate fields, one of them suffixed Press, so that the two can
		/// carry different labels.
		/// </summary>
		public LocalizedTextBind LeftThumbstickPress;
		public LocalizedTextBind LeftThumbstick;
		public LocalizedTextBind RightThumbstickPress;
		public LocalizedTextBind RightThumbstick;
		public LocalizedTextBind LeftShoulderButton;
		public LocalizedTextBind RightShoulderButton;
		public LocalizedTextBind LeftTriggerButton;
		public LocalizedTextBind RightTriggerButton;
	}
}
