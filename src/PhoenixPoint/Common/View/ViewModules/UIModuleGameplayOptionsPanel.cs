/*
 * Binds a free camera rotation toggle to the InputController and a telemetry consent toggle to an
 * integer entry in the OptionsComponent options. Init finds the input controller once, shows both
 * stored values, then subscribes. Deinit removes both listeners. Consent is written as 1 when the
 * toggle is turned on and 0 when it is turned off.
 */
using Base;
using Base.Core;
using Base.Input;
using Base.UI;
using PhoenixPoint.Common.Game;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewModules
{
	public class UIModuleGameplayOptionsPanel : MonoBehaviour, ISubmenu
	{
		public OptionsComponent OptionsComponent
		{
			get
			{
				// Looked up on first access and reused from _optionsComponent afterwards.
				return this._optionsComponent ?? (this._optionsComponent = GameUtl.GameComponent<OptionsComponent>());
			}
		}

		public void Init(bool setActive)
		{
			base.gameObject.SetActive(setActive);
			this.Init();
		}

		public void Show()
		{
			base.gameObject.SetActive(true);
		}

		public void Hide()
		{
			base.gameObject.SetActive(false);
		}

		public void Init()
		{
			// Looked up only the first time Init runs; later calls reuse the stored controller.
			if (this._inputController == null)
			{
				PhoenixGame phoenixGame = GameUtl.GameComponent<PhoenixGame>();
				this._inputController = phoenixGame.GetComponent<InputController>();
			}
			// Set before AddListener, so showing the current setting does not call
			// SetCameraSettings.
			this.FreeRotationCameraToggle.isOn = this._inputController.IsFreeCameraRotationEnabled;
			this.FreeRotationCameraToggle.onValueChanged.AddListener(new UnityAction<bool>(this.OnFreeCameraRotationEnableToggle));
			// -1 is passed as the fallback for when nothing is stored, marking a question the user
			// has not yet answered.
			int telemetryAnswer = this.OptionsComponent.Options.Get<int>("TelemetryInformationAccepted", -1);
			// 0 means declined and shows off, and any positive value shows on; a negative value,
			// including the -1 fallback, also shows on.
			if (telemetryAnswer == 0)
			{
				this.CollectTelemetryDataToggle.isOn = false;
			}
			else if (telemetryAnswer > 0)
			{
				this.CollectTelemetryDataToggle.isOn = true;
			}
			else
			{
				this.CollectTelemetryDataToggle.isOn = true;
			}
			// Attached after isOn is assigned, so showing the stored value writes nothing back and
			// an unset value stays unset until the user clicks the toggle.
			this.CollectTelemetryDataToggle.onValueChanged.AddListener(new UnityAction<bool>(this.OnCollectTelemetryDataToggle));
		}

		public void Deinit()
		{
			this.FreeRotationCameraToggle.onValueChanged.RemoveListener(new UnityAction<bool>(this.OnFreeCameraRotationEnableToggle));
			this.CollectTelemetryDataToggle.onValueChanged.RemoveListener(new UnityAction<bool>(this.OnCollectTelemetryDataToggle));
		}

		private void OnFreeCameraRotationEnableToggle(bool newValue)
		{
			this._inputController.SetCameraSettings(newValue);
		}

		private void OnCollectTelemetryDataToggle(bool newValue)
		{
			if (newValue)
			{
				this.OptionsComponent.Options.Set<int>("TelemetryInformationAccepted", 1);
			}
			else
			{
				this.OptionsComponent.Options.Set<int>("TelemetryInformationAccepted", 0);
			}
		}

		public const string TelemetryDataSetting = "TelemetryInformationAccepted";

		[LinkableUIAsset]
		public Toggle FreeRotationCameraToggle;

		[LinkableUIAsset]
		public Toggle CollectTelemetryDataToggle;

		private InputController _inputController;

		private OptionsComponent _optionsComponent;
	}
}
