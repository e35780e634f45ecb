// Stand-in of the Unity engine's Selectable: the base of the UI controls. It keeps whether it is interactable,
// can be selected, takes the pointer's press (so a control inside another clickable one gets its own click),
// and finds the nearest enabled control in a direction from where the controls stand.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        private static readonly List<Selectable> _enabledSelectables = new List<Selectable>();

        private bool _interactable = true;

        public Graphic targetGraphic;

        public ColorBlock colors;

        public bool interactable
        {
            get => _interactable;
            set => _interactable = value;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
        }

        public Image image
        {
            get => targetGraphic as Image;
            set => targetGraphic = value;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _enabledSelectables.Add(this);
        }

        protected override void OnDisable()
        {
            _enabledSelectables.Remove(this);
            base.OnDisable();
        }

        // Interactable unless it or a CanvasGroup above it says otherwise.
        public virtual bool IsInteractable()
        {
            if (!_interactable)
            {
                return false;
            }
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable)
                {
                    return false;
                }
            }
            return true;
        }

        public virtual void Select()
        {
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }

        public virtual Selectable FindSelectableOnLeft() => FindSelectable(Vector3.left);

        public virtual Selectable FindSelectableOnRight() => FindSelectable(Vector3.right);

        public virtual Selectable FindSelectableOnUp() => FindSelectable(Vector3.up);

        public virtual Selectable FindSelectableOnDown() => FindSelectable(Vector3.down);

        // The enabled, interactable control that lies most squarely and nearest in the direction.
        private Selectable FindSelectable(Vector3 direction)
        {
            Vector3 origin = transform.position;
            Selectable best = null;
            float bestScore = 0f;
            foreach (Selectable candidate in _enabledSelectables)
            {
                if (candidate == this || !candidate.IsInteractable())
                {
                    continue;
                }
                Vector3 offset = candidate.transform.position - origin;
                float along = Vector3.Dot(direction, offset);
                if (along <= 0f)
                {
                    continue;
                }
                float score = along / offset.sqrMagnitude;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = candidate;
                }
            }
            return best;
        }
    }
}
