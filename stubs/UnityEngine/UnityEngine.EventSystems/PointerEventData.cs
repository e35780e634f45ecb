// Stand-in of the Unity engine's PointerEventData: where a pointer is, what it presses, hovers and drags.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left,
            Right,
            Middle
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public InputButton button { get; set; }

        public Vector2 position { get; set; }

        public Vector2 pressPosition { get; set; }

        public Vector2 scrollDelta { get; set; }

        public float clickTime { get; set; }

        public int clickCount { get; set; }

        public bool eligibleForClick { get; set; }

        public GameObject pointerEnter { get; set; }

        /// <summary>
        /// Unlike Unity, setting this does not move the object pressed before into lastPress.
        /// </summary>
        public GameObject pointerPress { get; set; }

        public GameObject rawPointerPress { get; set; }

        public List<GameObject> hovered = new List<GameObject>();

        public RaycastResult pointerCurrentRaycast { get; set; }

        public RaycastResult pointerPressRaycast { get; set; }

        public Camera pressEventCamera { get; set; }
    }
}
