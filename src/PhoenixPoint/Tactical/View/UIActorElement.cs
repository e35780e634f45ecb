using Base.Entities;
using Base.UI;
using UnityEngine;

namespace PhoenixPoint.Tactical.View
{
    /// <summary>
    /// Screen element that follows one actor, such as its health bar or an item label. Init
    /// registers its tracker with the level's tracker controller and Done takes it away again. The
    /// element shows while its tracker is on screen and it is not hidden; selection, highlight and
    /// ownership by the viewer are passed to the Update methods that subclasses draw.
    /// </summary>
    [RequireComponent(typeof(UIObjectTracker))]
    public class UIActorElement : MonoBehaviour, UIObjectTrackerHolder, IUITrackerController
    {
        protected bool _visible;
        protected bool _hidden;
        protected bool _selected;
        protected bool _highlighted;
        protected bool _viewerOwned;

        private UIObjectTracker _uiObjectTracker;

        public ActorComponent Actor { get; private set; }

        public UIObjectTracker UIObjectTracker => _uiObjectTracker ?? (_uiObjectTracker = GetComponent<UIObjectTracker>());

        public virtual void Init(ActorComponent actor)
        {
            Actor = actor;
            UIObjectTracker.ObjectToTrack = actor.gameObject;
            actor.BaseMap.GetComponent<UIObjectTrackersController>().AddTracker(UIObjectTracker);
        }

        /// <summary>
        /// Destroys the element together with its tracker; an element never initialized has none.
        /// </summary>
        public virtual void Done()
        {
            Actor?.BaseMap.GetComponent<UIObjectTrackersController>().DestroyTracker(UIObjectTracker);
        }

        public void SetVisible(bool visible)
        {
            _visible = visible;
            UpdateVisible(_visible && !_hidden);
        }

        public void SetHidden(bool hidden)
        {
            _hidden = hidden;
            UpdateVisible(_visible && !_hidden);
        }

        public void SetSelected(bool selected)
        {
            _selected = selected;
            UpdateSelected(selected);
        }

        public void SetHighlighted(bool highlighted)
        {
            _highlighted = highlighted;
            UpdateHighlighted(highlighted);
        }

        public bool GetViewerOwned()
        {
            return _viewerOwned;
        }

        public void SetViewerOwned(bool viewerOwned)
        {
            _viewerOwned = viewerOwned;
            UpdateViewerOwned(viewerOwned);
        }

        /// <summary>
        /// Called by the tracker as it goes on or off screen.
        /// </summary>
        public virtual void SetUITrackerVisible(bool visible)
        {
            SetVisible(visible);
        }

        /// <summary>
        /// Shows or hides the children, so the element itself and its tracker stay active.
        /// </summary>
        protected virtual void UpdateVisible(bool visible)
        {
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(visible);
            }
        }

        protected virtual void UpdateSelected(bool selected)
        {
        }

        protected virtual void UpdateHighlighted(bool highlighted)
        {
        }

        protected virtual void UpdateViewerOwned(bool viewerOwned)
        {
        }
    }
}
