/*
 * Mirrors a Toggle onto a GameObject: Awake subscribes SwitchState, so each value change shows
 * Element when on and hides it when off.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace UnityTools.UI
{
    public class UIElementStateToggle : MonoBehaviour
    {
        public Toggle Toggle;
        public GameObject Element;

        private void Awake()
        {
            Toggle.onValueChanged.AddListener(SwitchState);
        }

        public void SwitchState(bool isOn)
        {
            Element.gameObject.SetActive(isOn);
        }
    }
}
