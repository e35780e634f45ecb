/*
 * Holds icon and hotkey images for a button, and looks up the required Button component again on
 * each property read.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Base.UI
{
    [System.Serializable]
    [RequireComponent(typeof(Button))]
    public class UIButtonIconController : MonoBehaviour
    {
        [LinkableUIAsset]
        public Image Icon;
        [LinkableUIAsset]
        public Image Hotkey;
        public Button Button => gameObject.GetComponent<Button>();
    }
}
