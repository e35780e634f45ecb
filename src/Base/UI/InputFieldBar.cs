/*
 * Moves a bar handle down its background in proportion to the input field's caret position, in
 * both play and edit mode.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Base.UI
{
    [ExecuteAlways]
    public class InputFieldBar : MonoBehaviour
    {
        public RectTransform BarBackground; 
        public RectTransform BarHandle;
        public InputField InputField;

        void Update()
        {
            if (BarBackground == null || BarHandle == null || InputField == null) return;
            // A caret at 5 in 10 characters gives 0.5, so the handle sits half the background
            // height down; empty text gives 0.
            var p = InputField.text.Length == 0 ? 0f : ((float)InputField.caretPosition) / ((float)InputField.text.Length);
            BarHandle.anchoredPosition = new Vector2(BarHandle.anchoredPosition.x, (-p) * BarBackground.rect.height);
        }
    }
}
