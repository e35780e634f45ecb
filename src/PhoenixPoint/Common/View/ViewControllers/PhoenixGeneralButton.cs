/*
 * Adds hover, press, hold and click handling on top of the Unity Button in BaseButton, and drives
 * optional Animator bool parameters and a list of colour controllers. Pointer handlers first set
 * VisualHovered or VisualPressed. Then, if the component is enabled and the button is
 * interactable, they switch the Normal, Highlighted and Pressed parameters and raise the
 * delegates. Update notices changes in those flags or IsEnabled and asks each ControlledElement to
 * recolour. A selected button with IsNonInteractableWhenSelected ignores most pointer input. With
 * a TabbingControl, a click makes the button that control's SelectedButton instead of returning it
 * to normal.
 */
using System;
using System.Collections.Generic;
using Base.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewControllers
{
	[ExecuteAlways]
	public class PhoenixGeneralButton : MonoBehaviour, IPointerDownHandler, IEventSystemHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IScrollHandler, IPointerClickHandler
	{
		public delegate void GeneralButtonPointerHoverEventHandler(bool isHover);
		public delegate void GeneralButtonPointerClickedEventHandler();
		/// <summary>
		/// With SendHoldEvents set, pointer down and up raise PointerHold, and clicks no longer
		/// raise PointerClicked.
		/// </summary>
		public delegate void GeneralButtonPointerHoldEventHandler(bool startHolding);

		public bool IsNonInteractableWhenSelected = true;
		public GeneralButtonPointerHoverEventHandler PointerHover;
		public GeneralButtonPointerHoverEventHandler PointerHoverUnfiltered;
		public GeneralButtonPointerClickedEventHandler PointerClicked;
		public GeneralButtonPointerHoldEventHandler PointerHold;
		public bool SendHoldEvents;
		public ButtonTabbingController TabbingControl;
		public bool IsEnabled;
		public bool IsSelected;
		public List<UIInteractableColorController> ControlledElements = new List<UIInteractableColorController>();
		public bool UseAnimatorController;
		public string NormalStateParameter = "IsNormal";
		public string EnabledStateParameter = "IsEnabled";
		public string HighlightedStateParameter = "IsHighlighted";
		public string PressedStateParameter = "IsPressed";
		public string InteractableStateParameter = "IsInteractable";
		[NonSerialized]
		private bool _visualPressed = true;
		[NonSerialized]
		private bool _visualHovered = true;
		[NonSerialized]
		private bool _visualEnabled = true;
		[Header("Visual state - shows the state runtime and changes visuals in edit mode")]
		public bool VisualPressed;
		public bool VisualHovered;
		public Button BaseButton;
		private Animator _animator;
		private bool _isPartOfTabbing;
		private bool _isPressed;
		/// <summary>
		/// Looks up the Animator once. It returns it only when it is enabled, active and has a
		/// controller; otherwise it returns null and SetAnimationState does nothing.
		/// </summary>
		private Animator PlayingAnimator
		{
			get
			{
				if (this._animator == null)
				{
					this._animator = GetComponent<Animator>();
				}
				if (this._animator != null && _animator.enabled && _animator.isActiveAndEnabled && _animator.gameObject.activeSelf && _animator.gameObject.activeInHierarchy && _animator.runtimeAnimatorController != null)
				{
					return this._animator;
				}
				return null;
			}
		}
		private void Awake()
		{
			if (BaseButton == null)
			{
				Debug.LogError("PhoenixGeneralButton cannot operate without basic Unity button attach to it.", this.gameObject);
			}
			// Tabbing membership is fixed here, so assigning TabbingControl after Awake does not
			// change click handling.
			_isPartOfTabbing = TabbingControl != null;
		}

        private void Start()
        {
			UpdateColorElements();
		}

        private void OnEnable()
		{
			// Hover is cleared on each enable and disable, and the animator parameters are rebuilt
			// from the button's current state.
			this.VisualHovered = false;
			this.ResetButtonAnimations();
		}

        private void OnDisable()
        {
			this.VisualHovered = false;
			this.ResetButtonAnimations();
		}

		public void SetEnabled(bool isEnabled)
		{
			// While this component is disabled, IsEnabled is not updated either.
			if (!base.enabled)
			{
				return;
			}
			this.IsEnabled = isEnabled;
			this.SetAnimationState(this.EnabledStateParameter, isEnabled);
		}

		public void SetAnimationInteractable(bool isInteractable)
		{
			if (!base.enabled)
			{
				return;
			}
			this.SetAnimationState(this.InteractableStateParameter, isInteractable);
		}
		private void Update()
		{
			// Recolouring happens only on frames where a visual flag or IsEnabled changed since
			// the last recolour.
			if (this._visualPressed != this.VisualPressed || this._visualHovered != this.VisualHovered || this._visualEnabled != this.IsEnabled)
			{
				this._visualHovered = this.VisualHovered;
				this._visualPressed = this.VisualPressed;
				this._visualEnabled = this.IsEnabled;
				this.UpdateColorElements();
			}
		}

		public void UpdateColorElements()
		{
			foreach (UIInteractableColorController controlledElement in this.ControlledElements)
			{
				controlledElement.UpdateColor(this);
			}
		}

		/// <summary>
		/// Rebuilds the animator parameters from interactable, IsEnabled and IsSelected. For
		/// example, a selected, interactable button ends with Normal false, Pressed true and
		/// VisualPressed true.
		/// </summary>
		public void ResetButtonAnimations()
		{
			this.VisualPressed = false;
			this.VisualHovered = false;
			if (!base.enabled)
			{
				return;
			}
			if (this.BaseButton.interactable)
			{
				this.SetAnimationInteractable(true);
				this.SetEnabled(this.IsEnabled);
				this.SetAnimationState(this.NormalStateParameter, true);
			}
			else
			{
				this.SetAnimationInteractable(false);
				this.SetEnabled(this.IsEnabled);
				this.SetAnimationState(this.NormalStateParameter, false);
			}
			if (this.IsSelected)
			{
				this.SetAnimationState(this.NormalStateParameter, false);
				this.SetAnimationState(this.PressedStateParameter, true);
				this.VisualPressed = true;
			}
			else
			{
				this.SetAnimationState(this.PressedStateParameter, false);
				this.VisualPressed = false;
			}
			this.UpdateColorElements();
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			this.VisualHovered = false;
			// The unfiltered hover delegate fires even when the component is disabled, the button
			// is not interactable, or it is selected.
			this.PointerHoverUnfiltered?.Invoke(isHover: false);
			if (!base.enabled)
			{
				return;
			}
			if (this.BaseButton.interactable)
			{
				if (this.IsSelected && this.IsNonInteractableWhenSelected)
				{
					return;
				}
				// While pressed, leaving does not reset the parameters, so the pressed look holds
				// until release.
				if (!this._isPressed)
				{
					this.SetAnimationState(this.NormalStateParameter, true);
					this.SetAnimationState(this.HighlightedStateParameter, false);
				}
				this.PointerHover?.Invoke(isHover: false);
			}
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			this.VisualHovered = true;
			this.PointerHoverUnfiltered?.Invoke(isHover: true);
			if (!base.enabled)
			{
				return;
			}
			if (this.BaseButton.interactable)
			{
				if (this.IsSelected && this.IsNonInteractableWhenSelected)
				{
					return;
				}
				if (!this._isPressed)
				{
					this.SetAnimationState(this.NormalStateParameter, false);
					this.SetAnimationState(this.HighlightedStateParameter, true);
				}
				this.PointerHover?.Invoke(isHover: true);
			}
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			this.VisualPressed = true;
			if (!base.enabled)
			{
				return;
			}
			if (this.SendHoldEvents)
			{
				// Hold start is reported before the selection check, and OnPointerUp reports hold
				// end for selected buttons, so the two stay paired.
				this.PointerHold?.Invoke(startHolding: true);
			}
			if (this.IsSelected && this.IsNonInteractableWhenSelected)
			{
				return;
			}
			if (this.BaseButton.interactable)
			{
				this.SetAnimationState(this.NormalStateParameter, false);
				this.SetAnimationState(this.HighlightedStateParameter, false);
				this.SetAnimationState(this.PressedStateParameter, true);
				this._isPressed = true;
			}
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			this.VisualPressed = false;
			// Without hold events, pointer-up only clears VisualPressed, and OnPointerClick does
			// the state reset.
			if (!this.SendHoldEvents)
			{
				return;
			}
			if (!base.enabled)
			{
				return;
			}
			if (this.IsSelected && this.IsNonInteractableWhenSelected)
			{
				this.PointerHold?.Invoke(startHolding: false);
				return;
			}
			// A release with no hovered objects, or off BaseButton's object, resets the button to
			// normal and ends the hold.
			if (eventData.hovered.Count == 0 || (eventData.hovered.Count > 0 && eventData.hovered.IndexOf(BaseButton.gameObject) < 0))
			{
				this.SetNormalState();
				this._isPressed = false;
				this.PointerHold?.Invoke(startHolding: false);
			}
			else if (this.BaseButton.interactable)
			{
				if (this._isPartOfTabbing)
				{
					this.TabbingControl.SelectedButton = this;
				}
				else
				{
					this.SetNormalState();
				}
				this._isPressed = false;
				if (this.SendHoldEvents)
				{
					this.PointerHold?.Invoke(startHolding: false);
				}
			}
		}

		public bool IsInteractable()
		{
			return this.BaseButton.interactable;
		}

		public void SetInteractable(bool isInteractable)
		{
			this.BaseButton.interactable = isInteractable;
			// IsEnabled is set to the same value as interactable before the animations are
			// rebuilt.
			this.SetEnabled(isInteractable);
			this.ResetButtonAnimations();
		}

		private void SetNormalState()
		{
			this.SetAnimationState(this.HighlightedStateParameter, false);
			if (this.BaseButton.interactable)
			{
				this.SetAnimationState(this.NormalStateParameter, true);
				this.SetAnimationState(this.PressedStateParameter, false);
				this.SetAnimationState(this.InteractableStateParameter, true);
			}
			else
			{
				this.SetAnimationState(this.NormalStateParameter, false);
				this.SetAnimationState(this.PressedStateParameter, false);
				this.SetAnimationState(this.InteractableStateParameter, false);
			}
		}

		public void OnScroll(PointerEventData eventData)
		{
			// Scroll input is passed to the first hovered object that has a ScrollRect, so a
			// button inside a scroll list does not swallow the wheel.
			if (eventData.hovered.Count <= 0)
			{
				return;
			}
			ScrollRect scrollRect = null;
			{
				foreach (GameObject item in eventData.hovered)
				{
					scrollRect = item.GetComponent<ScrollRect>();
					if (scrollRect != null)
					{
						break;
					}
				}
			}
			if (scrollRect != null)
			{
				scrollRect.OnScroll(eventData);
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (!base.enabled)
			{
				return;
			}
			if (this.IsSelected && this.IsNonInteractableWhenSelected)
			{
				return;
			}
			if (eventData.hovered.Count == 0 || (eventData.hovered.Count > 0 && eventData.hovered.IndexOf(BaseButton.gameObject) < 0))
			{
				this.SetNormalState();
				this._isPressed = false;
			}
			else if (this.BaseButton.interactable)
			{
				if (this._isPartOfTabbing)
				{
					this.TabbingControl.SelectedButton = this;
				}
				else
				{
					this.SetNormalState();
				}
				this._isPressed = false;
				// With SendHoldEvents set, a click updates state but raises no PointerClicked.
				if (!this.SendHoldEvents)
				{
					this.PointerClicked?.Invoke();
				}
			}
		}

		public void RemoveAllClickedDelegates()
		{
			if (this.PointerClicked == null)
			{
				return;
			}
			// Removes each entry of a snapshot of the invocation list, which leaves PointerClicked
			// null.
			Delegate[] invocationList = this.PointerClicked.GetInvocationList();
			for (int i = 0; i < invocationList.Length; i++)
			{
				this.PointerClicked -= invocationList[i] as GeneralButtonPointerClickedEventHandler;
			}
		}

		private void SetAnimationState(string param, bool value)
		{
			// Parameters are set only when animator use is turned on and the object itself is
			// active.
			if (UseAnimatorController && gameObject.activeSelf)
			{
				if (PlayingAnimator == null)
				{
					return;
				}
				// When layer 0's current state reports zero length, the animator is advanced by
				// zero time before the bool is set.
				if (PlayingAnimator?.GetCurrentAnimatorStateInfo(0).length == 0f)
				{
					_animator.Update(0f);
				}
				PlayingAnimator?.SetBool(param, value);
			}
		}
	}
}
