/*
 * Colors the Text and Image on its own object with a warning, secondary or primary color. Each
 * color comes from its own UIColorDef when set and otherwise from the older ColorSetup group.
 * Colors apply on Awake and whenever UpdateColor or SetWarningActive asks.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Base.UI
{
    public class UIColorController : MonoBehaviour
    {
        public bool Enabled = true;
        public UIColorDef PrimaryColorDef;
        public UIColorDef SecondaryColorDef;
        public UIColorDef WarningColorDef;

        [Header("DEPRECATED! DO NOT USE!")]
        public UIColorsDef ColorSetup;

        public bool UseSecondaryColor;
        public bool WarningActive;

        public void SetWarningActive(bool warningActive, bool forceColorUpdate = false)
        {
            // An unchanged warning state skips recoloring unless forced.
            if(!forceColorUpdate && WarningActive == warningActive) return;
            WarningActive = warningActive;
            SetColor();
        }

        void Awake()
        {
            SetColor();
        }

        public void UpdateColor()
        {
            SetColor();
        }

        private void SetColor()
        {
            if(!Enabled) return;
            // No color is applied without ColorSetup, even when all three UIColorDef fields are
            // set.
            if(ColorSetup == null) return;
            Text text = gameObject.GetComponent<Text>();
            if(text != null) text.color = GetColor();
            Image image = gameObject.GetComponent<Image>();
            if(image != null) image.color = GetColor();
        }

        private Color GetColor()
        {
            // Warning wins over secondary, and secondary wins over primary.
            if(WarningActive)
            {
                if(WarningColorDef != null) return WarningColorDef.Color;
                return ColorSetup.WarningUIColor;
            }
            if(UseSecondaryColor)
            {
                if(SecondaryColorDef != null) return SecondaryColorDef.Color;
                return ColorSetup.SecondaryUIColor;
            }
            if(PrimaryColorDef != null) return PrimaryColorDef.Color;
            return ColorSetup.PrimaryUIColor;
        }
    }
}
