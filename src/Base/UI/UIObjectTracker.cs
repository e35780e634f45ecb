/*
 * Keeps a UI element on screen over a point in the world. WorldPosition gives the tracked object's
 * position plus an offset, a manually set point, or a frozen snapshot. UpdateScreenPosition
 * projects that point through a camera and adds the screen offset. It can then clamp the element
 * inside the screen and pull it toward a leash transform. EnableVisuals toggles child renderers,
 * notifies child IUITrackerController components and records the result in IsVisible. Awake must
 * run before UpdateScreenPosition: it fills RectTransform and saves the initial offsets that
 * UIObjectTrackersController uses to reset ScreenOffset.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Utils.Maths;
using UnityEngine;
using Base.Core;

namespace Base.UI
{
    public class UIObjectTracker : MonoBehaviour
    {
        /// <summary>
        /// When true, WorldOffset is rotated by the tracked object's rotation, so the offset stays
        /// fixed relative to that object. Otherwise it is applied along the world axes.
        /// </summary>
        public bool WorldRespectRotation = true;
        public GameObject ObjectToTrack;
        public Vector3 ScreenOffset = Vector3.zero;
        public Vector3 WorldOffset = Vector3.zero;
        public bool KeepOnScreen;
        public int SortPriority = 0;
        /// <summary>
        /// When set, every write to ScreenPosition is ignored, so the element stays where it was
        /// last placed.
        /// </summary>
        public bool KeepLastScreenPosition = false;
        /// <summary>
        /// Read by UIObjectTrackersController.AddTracker. When true and a trackers root exists,
        /// this GameObject is reparented under that root and takes part in depth sorting.
        /// </summary>
        public bool MoveGOToTrackersModule = true;

        [Header("UI Leash")]
        public RectTransform LeashToTransform;
        [Range(0,1), Tooltip("0 - will not move from translated world position, 1 - will move to leash's transform position")]
        public float LeashStrength;
        public RectTransform RectTransform;

        Vector3 _worldPosition;
        bool _keepLastWorldPosition = false;

        /// <summary>
        /// Priority order is a frozen snapshot while KeepLastWorldPosition is on, then the tracked
        /// object, then the stored fallback point. The setter only stores that fallback, so it has
        /// no effect while ObjectToTrack is assigned.
        /// </summary>
        public Vector3 WorldPosition
        {
            get
            {
                if (_keepLastWorldPosition)
                {
                    return LastWorldPosition;
                }

                if (ObjectToTrack != null)
                {
                    Quaternion r = WorldRespectRotation ? ObjectToTrack.transform.rotation : Quaternion.identity;
                    return ObjectToTrack.transform.position + (r * WorldOffset);
                }

                return _worldPosition + WorldOffset;
            }
            set => _worldPosition = value;
        }

        public Vector3 ScreenPosition
        {
            get => RectTransform.position;
            set
            {
                if (!KeepLastScreenPosition)
                {
                    RectTransform.position = value;
                }
            }
        }

        /// <summary>
        /// The controller treats such trackers as always visible and skips its view-cone test for
        /// them.
        /// </summary>
        public bool ShouldAlwaysUpdateScreenPosition => ObjectToTrack == null && LeashToTransform != null;

        public Bounds WorldBounds => UnityUtil.GetGuiBounds(this);
        public Vector3 InitialScreenOffset { get; private set; }
        public Vector3 InitialWorldOffset { get; private set; }

        public bool KeepLastWorldPosition
        {
            get => _keepLastWorldPosition;
            set
            {
                // The snapshot is taken before the flag is set, because once the flag is on
                // WorldPosition returns the old snapshot instead of the live position.
                if (value)
                {
                    LastWorldPosition = WorldPosition;
                }

                _keepLastWorldPosition = value;
            }
        }

        public Vector3 LastWorldPosition { get; private set; }
        public bool IsVisible { get; private set; }

        public void Awake()
        {
            RectTransform = GetComponent<RectTransform>();
            InitialScreenOffset = ScreenOffset;
            InitialWorldOffset = WorldOffset;
            IsVisible = false;
        }

        private List<Renderer> _renderers;
        private List<IUITrackerController> _iTrackerControllers;

        public void EnableVisuals(bool enable)
        {
            // Child components are collected once, on the first call, and cached. Children added
            // later are not toggled.
            if (_renderers == null)
            {
                _renderers = GetComponentsInChildren<Renderer>().ToList();
                _iTrackerControllers = GetComponentsInChildren<IUITrackerController>().ToList();
            }

            foreach (var r in _renderers)
            {
                r.enabled = enable;
            }

            foreach (var iTracker in _iTrackerControllers)
            {
                iTracker.SetUITrackerVisible(enable);
            }

            IsVisible = enable;
        }

        public void UpdateScreenPosition(Camera cam)
        {
            var p = cam.WorldToScreenPoint(WorldPosition);
            // A NaN projection leaves the element at its previous screen position.
            if (p.IsNaN())
            {
                return;
            }

            p += ScreenOffset;

            if (KeepOnScreen)
            {
                // The element is moved to the unclamped point first, so WorldBounds measures it
                // there before the constraint offset is computed.
                ScreenPosition = p;

                // A rectangle centred at half the screen width and height with full screen size,
                // so it spans 0..width by 0..height in pixels.
                var bounds = new Bounds(new Vector3(Screen.width * .5f, Screen.height * .5f),
                    new Vector3(Screen.width, Screen.height));
                Vector3 constrainOffset = UnityUtil.ConstrainTo(WorldBounds, bounds);
                p += constrainOffset;
            }

            if (LeashToTransform)
            {
                p = Vector3.Lerp(p, LeashToTransform.position, LeashStrength);
            }

            // The leash blend comes after clamping and is not clamped again.
            ScreenPosition = p;
        }
    }

    /// <summary>
    /// Implemented by UI components under a tracker. The controller gathers them and uses the
    /// exposed tracker to push overlapping elements apart vertically.
    /// </summary>
    public interface UIObjectTrackerHolder
    {
        UIObjectTracker UIObjectTracker
        {
            get;
        }
    }
    
    /// <summary>
    /// Called from EnableVisuals with the same flag, so child components can follow the tracker
    /// being shown or hidden.
    /// </summary>
    public interface IUITrackerController
    {
        void SetUITrackerVisible(bool visible);
    }
}
