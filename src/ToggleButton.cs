/*
 * Turns a Button into an on/off toggle. Each click, or a Toggle call, flips IsOn, shows or hides
 * the background graphic and refreshes the colour controllers.
 */
using PhoenixPoint.Common.View.ViewControllers;
using UnityEngine;
using UnityEngine.UI;

public class ToggleButton : MonoBehaviour {

	public Button BaseButton;

	[Tooltip("The background that would be hidden/shown when IsOn is true/false")]
	public Image ShowHideGraphic;

	[Tooltip("the sprite (image) that the button will show")]
	public Image ButtonSprite;
	
	public bool IsOn;
	
	private Base.UI.UIColorController _buttonSpriteController;
	private PhoenixGeneralButton _generalButton;
	
	private void Awake() {
		// ClearOnClickListeners re-adds this listener after removing all others, so toggling keeps
		// working.
		BaseButton.onClick.AddListener(OnToggleButtonClicked);
		_buttonSpriteController = ButtonSprite.GetComponent<Base.UI.UIColorController>();
		_generalButton = GetComponent<PhoenixGeneralButton>();
		// Applies colours for the starting IsOn value; the background's active state is left as
		// set up.
		UpdateToggleGraphics();
	}

	public void ClearOnClickListeners() {
		BaseButton.onClick.RemoveAllListeners();
		BaseButton.onClick.AddListener(OnToggleButtonClicked);
	}

	public void Toggle() {
		OnToggleButtonClicked();
	}

	
	private void OnToggleButtonClicked() {
		IsOn = !IsOn;
		ShowHideGraphic.gameObject.SetActive(IsOn);
		UpdateToggleGraphics();
	}

	private void UpdateToggleGraphics() {
		if (_buttonSpriteController != null) {
			// The secondary colour is shown while the toggle is off.
			_buttonSpriteController.UseSecondaryColor = !IsOn;
			_buttonSpriteController.UpdateColor();
		}

		if (_generalButton != null) {
			_generalButton.UpdateColorElements();
		}
	}
}
