/*
 * One mutation button: it shows a mutation's icon and mutagen cost and turns the button's pointer
 * events into calls on the delegates its section supplied.
 */
using Base.UI;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.View.ViewControllers;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
    public class UIModuleMutationsSlot : UIModuleBehavior
    {
        [LinkableUIAsset] public Image ArtImage;
        [LinkableUIAsset] public Text CostLabel;
        [LinkableUIAsset] public Text CostText;
        [LinkableUIAsset] public Image CostIcon;
        [LinkableUIAsset] public GameObject AvailableMarker;
        [LinkableUIAsset] public GameObject AppliedMarker;

        /// <summary>
        /// Bound by InitView; the section and the parent module read it on every event.
        /// </summary>
        public ItemDef Mutation { get; private set; }
        private PhoenixGeneralButton _button;

        private UIModuleMutationSection.MutationActionHandler _onMutationHover;
        private UIModuleMutationSection.MutationActionHandler _onMutationHoverOut;
        private UIModuleMutationSection.MutationActionHandler _onMutationClick;

        /// <summary>
        /// Rebinding also resets the button to enabled and unselected and resets its animations.
        /// </summary>
        public void InitView(ItemDef possibleMutation,
            UIModuleMutationSection.MutationActionHandler hoverAction,
            UIModuleMutationSection.MutationActionHandler hoverOutAction,
            UIModuleMutationSection.MutationActionHandler clickAction)
        {
            Mutation = possibleMutation;

            _onMutationHover = hoverAction;
            _onMutationHoverOut = hoverOutAction;
            _onMutationClick = clickAction;

            ArtImage.sprite = possibleMutation.ViewElementDef.RosterIcon;
            CostText.text = possibleMutation.ManufactureMutagen.ToString();
            _button.SetEnabled(true);
            _button.IsSelected = false;
            _button.ResetButtonAnimations();
            ButtonTabbingController buttonController = _button.transform.parent.GetComponent<ButtonTabbingController>();
            if (buttonController.SelectedButton == null)
            {
                buttonController.SelectedButton = null;
            }
        }

        public void SetEnable(bool enabled)
        {
            _button.SetEnabled(enabled);
        }

        // ReSharper disable once UnusedMember.Local
        private void Awake()
        {
            // Pointer events are subscribed once here, but the delegates they call are set later
            // by InitView; the null-conditional invokes make earlier events do nothing.
            _button = GetComponent<PhoenixGeneralButton>();
            _button.PointerHover += OnMutationHover;
            _button.PointerClicked += OnMutationClick;
        }

        /// <summary>
        /// A single pointer-hover event carries both enter and exit, and it is split here into the
        /// two delegates.
        /// </summary>
        private void OnMutationHover(bool pointerEnter)
        {
            if (pointerEnter)
            {
                _onMutationHover?.Invoke(this);
            }
            else
            {
                _onMutationHoverOut?.Invoke(this);
            }
        }

        private void OnMutationClick()
        {
            _onMutationClick?.Invoke(this);
        }
    }
}
