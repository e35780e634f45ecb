/*
 * Reports pointer entry and exit on this UI element to FreeCursorSettingsDef. It remembers whether
 * the pointer is inside, so disabling the element while it is hovered still sends the matching
 * exit call.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Base.UI
{
    public class FreeCursorResistanceElement : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {  
        private bool _cursorIn;

        public void OnPointerEnter(PointerEventData eventData)
        {
            FreeCursor.FreeCursorSettingsDef.FreeCursorEnter(this);
            _cursorIn = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            FreeCursor.FreeCursorSettingsDef.FreePointerExit(this);
            _cursorIn = false;
        }

        public void OnDisable()
        {
            if (_cursorIn)
                FreeCursor.FreeCursorSettingsDef.FreePointerExit(this);
        }
    }
}
