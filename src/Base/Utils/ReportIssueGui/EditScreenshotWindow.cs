/*
 * A Unity UI window that shows a screenshot texture and lets the user scribble red lines on it by
 * dragging with the pointer. A right button press restores the texture from
 * OriginalScreenshotTexture, and a double left click hides the window. Setting ScreenshotTexture
 * caches the image's on-screen pixel size and the texel-per-pixel ratio. OnDrag relies on those
 * cached values to turn pointer positions into texel coordinates, then draws a segment from the
 * previous texel through DrawLine, which stamps squares with DrawSpot. Awake must bind
 * _screenshotRawImage before ScreenshotTexture is assigned, and the texture must be assigned
 * before any drag.
 */
using Base.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Base.Utils.ReportIssueGui
{
    public class EditScreenshotWindow : MonoBehaviour
    {
        public Texture2D OriginalScreenshotTexture;
        
        /// <summary>
        /// Filled by Binder.BindFields in Awake; until then it is null and the ScreenshotTexture
        /// setter would fail.
        /// </summary>
        [Bind] private RawImage  _screenshotRawImage;

        private Texture2D _screenshotTexture;
        
        /// <summary>
        /// Texels per screen pixel on each axis, used by OnDrag to scale pointer coordinates into
        /// the texture.
        /// </summary>
        private Vector2 _imageRectToTextureRectRatio;
        private Vector2 _imageRectDimensions;
        
        /// <summary>
        /// Texel reached by the last drag event, so that consecutive events are joined by a line
        /// rather than left as separate dots.
        /// </summary>
        private Vector2? _prevDragTexel;

        public bool Visible {
            get { return gameObject.activeSelf; }
            set {
                if (value == Visible)
                    return;
              
                gameObject.SetActive(value);
            }
        }
        
        public Texture2D ScreenshotTexture
        {
            get
            {
                return _screenshotTexture;
            }
            set
            {
                _screenshotTexture = value;
                _screenshotRawImage.texture = _screenshotTexture;
                
                var canvas = GetComponentInParent<Canvas>();
                var rectTransform = _screenshotRawImage.rectTransform;
                // Rect sizes are in canvas units, so multiplying by the scale factor gives screen
                // pixels; e.g. a 400x300 rect on a canvas scaled by 2 gives 800x600.
                _imageRectDimensions = new Vector2(rectTransform.rect.width * canvas.scaleFactor, rectTransform.rect.height * canvas.scaleFactor);
                // E.g. a 1600x1200 texture shown at 800x600 pixels gives a ratio of (2, 2), so
                // each screen pixel spans two texels.
                _imageRectToTextureRectRatio = new Vector2(_screenshotTexture.width / _imageRectDimensions.x, _screenshotTexture.height / _imageRectDimensions.y);
            }
        }
        
        private void Awake()
        {
            Binder.BindFields(this, null);
            
            var eventTrigger = gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
            UnityUtil.AddCallback(eventTrigger, UnityEngine.EventSystems.EventTriggerType.BeginDrag, OnBeginDrag);
            UnityUtil.AddCallback(eventTrigger, UnityEngine.EventSystems.EventTriggerType.Drag, OnDrag);
            UnityUtil.AddCallback(eventTrigger, UnityEngine.EventSystems.EventTriggerType.PointerClick, OnClick);
            UnityUtil.AddCallback(eventTrigger, UnityEngine.EventSystems.EventTriggerType.PointerDown, OnButtonDown);
            UnityUtil.AddCallback(eventTrigger, UnityEngine.EventSystems.EventTriggerType.Scroll, OnScroll);
        }

        private void OnScroll(BaseEventData ev)
        {
            Debug.Log(((PointerEventData) ev).scrollDelta);
        }

        private void OnButtonDown(BaseEventData ev)
        {
            if (((PointerEventData) ev).button == PointerEventData.InputButton.Right)
            {
                // Overwrites every stroke drawn so far with the untouched original; the two
                // textures need matching size and format for CopyTexture.
                Graphics.CopyTexture(OriginalScreenshotTexture, _screenshotTexture);
            }
        }

        private void OnClick(BaseEventData ev)
        {
            var dragEvent = (PointerEventData) ev;
            if (dragEvent.button == PointerEventData.InputButton.Left && dragEvent.clickCount == 2)
                Visible = false;
        }

        public int DrawLineWidth = 2;
        
        private void OnBeginDrag(BaseEventData ev)
        {
            ((PointerEventData) ev).eligibleForClick = false;
            _prevDragTexel = null;
        }
        
        private void OnEndDrag(BaseEventData ev)
        {
            Debug.Log("OnEndDrag " + ev);
        }
     
        private void OnDrag(BaseEventData ev)
        {
            var dragEvent = (PointerEventData) ev;
            UnityEngine.RectTransformUtility.ScreenPointToLocalPointInRectangle(_screenshotRawImage.rectTransform, dragEvent.position, null, out Vector2 coord);
            // Converts local rect units to screen pixels, matching _imageRectDimensions.
            coord *= GetComponentInParent<Canvas>().scaleFactor;
            // Moves the origin from the rect's center to its lower-left corner, which matches
            // texel space when the pivot is centered; e.g. on an 800x600 image the local point
            // (-400, -300) becomes (0, 0).
            coord += _imageRectDimensions / 2;

            var curDragTexel = new Vector2(_imageRectToTextureRectRatio.x * coord.x, _imageRectToTextureRectRatio.y * coord.y);
            // On the first event of a drag the line has zero length, so DrawLine stamps a single
            // spot.
            if (_prevDragTexel == null)
                _prevDragTexel = curDragTexel;
            
            DrawLine(_screenshotTexture, (int)_prevDragTexel.Value.x, (int)_prevDragTexel.Value.y, (int)curDragTexel.x, (int)curDragTexel.y, DrawLineWidth, Color.red);
            // SetPixel only changes the CPU copy; Apply uploads it so the RawImage shows the new
            // stroke.
            _screenshotTexture.Apply();
            _prevDragTexel = curDragTexel;
        }

        private void DrawSpot(Texture2D tex, int x, int y, int lineWidth, Color color)
        {
            // The square covers [x - w/2, x + w/2) with integer division: width 2 paints x-1 and
            // x, width 3 also paints only two columns, and width 1 paints nothing.
            for (var lx = x - lineWidth / 2; lx < x + lineWidth / 2; lx++)
            {
                for (var ly = y - lineWidth / 2; ly < y + lineWidth / 2; ly++)
                {
                    // Clips pixels that fall outside the texture, so strokes near the border do
                    // not throw.
                    if (lx < 0 || lx >= tex.width || ly < 0 || ly >= tex.height)
                        continue;
                    
                    tex.SetPixel(lx, ly, color);
                }
            }
        }
        
        /// <summary>
        /// Bresenham's integer line walk, stepping one pixel at a time along the longer axis and
        /// stamping a DrawSpot at each step.
        /// </summary>
        private void DrawLine(Texture2D texture, int x0, int y0, int x1, int y1, int lineWidth, Color col){
            int dy = (int)(y1-y0);
            int dx = (int)(x1-x0);
            int stepx, stepy;

            if (dy < 0) {
                dy = -dy;
                stepy = -1;
            } else {
                stepy = 1;
            }
            if (dx < 0) {
                dx = -dx;
                stepx = -1;
            } else {
                stepx = 1;
            }
            // Doubling both deltas lets the error term start at half a step (dy - dx/2) without
            // using fractions.
            dy <<= 1;                                                  
            dx <<= 1;

            DrawSpot(texture, x0, y0, lineWidth, col);
            // Lines that are wider than tall step along x, and the others step along y, so no
            // pixel gaps appear on steep lines.
            if (dx > dy) {
                int fraction = dy - (dx >> 1);                         
                // The loop stops once it is within one pixel of the endpoint, so the endpoint is
                // not stamped here; the next drag segment starts from it and stamps it.
                while (Mathf.Abs(x0 - x1) > 1) {
                    if (fraction >= 0) {
                        y0 += stepy;
                        fraction -= dx;                                
                    }
                    x0 += stepx;
                    fraction += dy;                                    
                    DrawSpot(texture, x0, y0, lineWidth, col);
                }
            } else {
                int fraction = dx - (dy >> 1);
                while (Mathf.Abs(y0 - y1) > 1) {
                    if (fraction >= 0) {
                        x0 += stepx;
                        fraction -= dy;
                    }
                    y0 += stepy;
                    fraction += dx;
                    DrawSpot(texture, x0, y0, lineWidth, col);
                }
            }
        }
        
    }
}
