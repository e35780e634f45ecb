/*
 * Switches between mockup screens by hiding HideObjects and showing ShowObjects when a Button on
 * the same object is clicked, or when a Toggle is turned on if there is no Button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UnityTools.UI
{
    public class WindowToWindowMockupTransition : MonoBehaviour
    {
        public List<GameObject> HideObjects;
        public List<GameObject> ShowObjects;

        private void Awake()
        {
            // A Button takes priority; the Toggle is only looked up when no Button exists.
            var button = gameObject.GetComponent<Button>();
            if (button == null)
            {
                var toggle = gameObject.GetComponent<Toggle>();
                if (toggle == null)
                {
                    // Without either component nothing is subscribed, so Transition only runs when
                    // called directly.
                    Debug.LogWarning("No interactable element to attach to.");
                    return;
                }
                // Only turning the toggle on triggers the transition; turning it off does nothing.
                toggle.onValueChanged.AddListener(ToggleTransition);
                return;
            }
            
            button.onClick.AddListener(Transition);
        }

        public void Transition()
        {
            // Hiding runs before showing, so an object listed in both lists ends up active.
            foreach (var item in HideObjects)
            {
                item.SetActive(false);
            }

            foreach (var item in ShowObjects)
            {
                item.SetActive(true);
            }
        }

        public void ToggleTransition(bool isOn)
        {
            if (isOn)
                Transition();
        }
    }
}
