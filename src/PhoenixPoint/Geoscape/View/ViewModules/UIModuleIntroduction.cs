/*
 * Raises OnConfirm each time the linked confirm button is clicked; the listener is only attached
 * in Start.
 */
using System;
using Base.UI;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewModules {
	public class UIModuleIntroduction : UIModuleBehavior
	{
		[LinkableUIAsset]
		public Button ConfirmButton;

		public event Action OnConfirm;

		public void Start()
		{
			ConfirmButton.onClick.AddListener(ConfirmClicked);
		}

		private void ConfirmClicked()
		{
			this.OnConfirm?.Invoke();
		}
	}
}
