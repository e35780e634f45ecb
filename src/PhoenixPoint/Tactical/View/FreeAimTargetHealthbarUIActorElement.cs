/*
 * Health and armor bar shown over a free-aim target, which is a body part or an item slot rather
 * than a whole actor. The entry point is Init(IDamageReceiver, ...). It binds to the receiver's
 * actor, tracks its aim point, and reads health and armor from the receiver itself. It then sets
 * the hidden, selected and highlighted flags, which drive animator booleans. Status, body part and
 * notification updates are empty overrides, so only the bars, the name text and the animator state
 * change.
 */
using Base.UI;
using UnityEngine;
using UnityEngine.UI;
using Base.Entities;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;

namespace PhoenixPoint.Tactical.View
{
    public class FreeAimTargetHealthbarUIActorElement : HealthbarUIActorElement
    {
        [Header("Free Aim Target Settings")]

        [LinkableUIAsset]
        public Text BodypartNameText;

        [LinkableUIAsset]
        public MaskValueBarElement ArmorBarAlternate;

        public bool AlwaysShowAfterHighlight = true;

        public enum TargetTextDisplayType
        {
            BodypartName,
            SlotName
        }

        public TargetTextDisplayType TargetDisplayType;

        [Space]
        [LinkableUIAsset]
        public RectTransform TargetNameGroupTransform;

        [LinkableUIAsset]
        public RectTransform HealthBarGroupTransform;

        private bool _lodHidden;

        public override void Init(ActorComponent actor)
        {
            // Skips base setup when already bound to this actor, so moving between parts of the
            // same actor does not reinitialize the element.
            if (this.Actor != actor)
            {
                base.Init(actor);
            }
        }

        protected override void InitHealthbar(ActorComponent actor)
        {
            // Only the main colour is applied here.
            this.HealthBar.SetMainColor(this.MainColor);
        }

        public void Init(IDamageReceiver recv, bool hidden, bool obstructed, bool highlighted, RectTransform leashTransform)
        {
            Init(recv.GetActor());
            UIObjectTracker.ObjectToTrack = recv.GetAimPoint().gameObject;

            BodypartNameText.text = GetReceiverDisplayName(recv);
            // Stats come from the receiver rather than the actor, so the bars show the part's own
            // health and armor.
            _healthStat = recv.GetHealth();
            _armorStat = recv.GetArmor();
            UpdateHealth(showChangeOnHealthbar: false);
            UpdateArmor();

            // _selected still holds the state from the previous call, because SetSelected runs
            // below. With AlwaysShowAfterHighlight, a bar that was selected therefore stays
            // visible after the highlight ends.
            bool isHighlightedOrShownAfterHighlight = highlighted || (AlwaysShowAfterHighlight && _selected);

            // Hidden only when the caller asks for it and the bar is neither highlighted nor kept
            // visible.
            SetHidden(!isHighlightedOrShownAfterHighlight && hidden);
            // hide bars details if seen through obstruction
            SetSelected(isHighlightedOrShownAfterHighlight || (!obstructed && !hidden));
            SetHighlighted(highlighted);
            // Passing null clears the leash whenever the bar is not highlighted.
            SetLeashTransform(_highlighted ? leashTransform : null);
        }

        private string GetReceiverDisplayName(IDamageReceiver recv)
        {
            // An item slot shows its item's name unless SlotName display is chosen. It falls back
            // to the slot's own name when there is no item or no item name.
            if(recv is ItemSlot slot && TargetDisplayType != TargetTextDisplayType.SlotName)
            {
                return slot.StrongItem?.GetDisplayName() ?? recv.GetDisplayName();
            }

            return recv.GetDisplayName();
		}

		private void SetLeashTransform(RectTransform leashTransform)
		{
			this.UIObjectTracker.LeashToTransform = leashTransform;
		}

		/// <summary>
		/// Intentionally empty, so free-aim bars never show notification messages.
		/// </summary>
		public override void AddNotificationMessage(string messageId, Sprite icon = null, string text = null, int? val = null)
		{

		}

		protected override void UpdateSelected(bool selected)
        {
            // Animator parameters are only set while the object is active in the hierarchy.
            if (this._animator != null && this.gameObject.activeInHierarchy)
            {
                this._animator.SetBool("Selected", this._selected);
            }
        }

        protected override void UpdateHighlighted(bool highlighted)
        {
            if (this._animator != null && this.gameObject.activeInHierarchy)
            {
                this._animator.SetBool("Highlighted", this._highlighted);
            }
            if (!highlighted)
            {
                ResetMoveToForeground();
            }
            else
            {
                MoveToForeground();
            }

            this._dirtyFlags |= DirtyFlags.Health; //can't show/hide parts without data, it is 0 at creation
        }

        public void SetLevelOfDetailHidden(bool lodHidden)
        {
            this._lodHidden = lodHidden;
            this.UpdateLevelOfDetail();
        }

        private void UpdateLevelOfDetail()
        {
            if (this._animator != null && this.gameObject.activeInHierarchy)
            {
                this._animator.SetBool("LODHidden", this._lodHidden);
            }
        }

        protected override void UpdateBodyParts()
        {            
        }

        protected override void UpdateStatuses()
        {

        }

        protected override void UpdateHealth(bool showChangeOnHealthbar)
        {            
            // A missing stat reads as 0, which leaves an empty bar and the text "0".
            float maxValue = this._healthStat?.Max.EndValue ?? 0.0f;
            float currentValue = this._healthStat?.Value.EndValue ?? 0.0f;
            this.HealthBar.MaxValue = maxValue;
            this.HealthBar.LimitValue = maxValue;
            this.HealthBar.CurrentValue = currentValue;
            this.HealthBar.UpdateValue(showChangeOnHealthbar);

            // Rounded up, so 0.2 remaining health shows as "1" rather than "0".
            this.HealthAmountText.text = Mathf.CeilToInt(currentValue).ToString();
        }

        protected override void UpdateArmor()
        {
            float maxValue = this._armorStat?.Max.EndValue ?? 0.0f;
            float currentValue = this._armorStat?.Value.EndValue ?? 0.0f;

            // applies to predicted damage armor values
            ArmorBarAlternate.MaxValue = maxValue;
            ArmorBarAlternate.CurrentValue = currentValue;
            ArmorBarAlternate.UpdateValue();

            // applies to predicted damage values
            this.ArmorBar.MaxValue = maxValue;
            this.ArmorBar.CurrentValue = currentValue;
            // Average armor loss from the current damage prediction, or 0 when there is none.
            this.ArmorBar.PredictedChange = this.DamagePrediction?.AverageArmorDamage ?? 0.0f;
            this.ArmorBar.UpdateValue();
            
            // The text field is optional, and Unity's object truth test skips it when unassigned.
            if (this.ArmorAmountText)
            {
                this.ArmorAmountText.text = Mathf.CeilToInt(currentValue).ToString();
            }
        }
    }
}
