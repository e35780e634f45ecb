/*
 * Drives one tooltip widget. After Init places it beside its target and hides it, Update shows it
 * once the mouse has rested over the target for longer than the appear delay, and fades it in.
 * When the target is gone, inactive or no longer hovered, it fades the widget out and then
 * destroys it.
 */
using UnityEngine;

public class UITooltip : MonoBehaviour
{
    public UnityEngine.UI.Text Text;
    public UnityEngine.UI.Image Background;
    /// <summary>
    /// The order must match the axes array in TTUtil.PopupUpdatePosition, which receives this value
    /// cast to int.
    /// </summary>
    public enum Position
    {
        RightTop,
        LeftTop,
        RightMiddle,
        LeftMiddle,
        Bottom,
        Top,
    }
    private Position _position;
    private float _appearDelay = 0.4f;
    private float _fadeInSpeed = 8;
    private float _fadeOutSpeed = 8;
    private bool _mouseInside;
    private Vector3 _prevMousePos;
    private float _mouseMoveTimestamp ;
    private float _alpha;

    private GameObject _target;

    public static void UpdateHorizontalFit(GameObject rootGO, GameObject txtGO, float maxWidth)
    {
    }

    public void OnMouseExit()
    {
        _mouseInside = false;
    }
    public void OnMouseEnter()
    {
        _mouseInside = true;
    }
    private void Show(bool show)
    {
        Text.gameObject.SetActive(show);
        Background.gameObject.SetActive(show);
    }
    private void UpdateAlpha(float alpha)
    {
        System.Action<GameObject> setAlpha = tooltipObject =>
        {

            tooltipObject.GetComponent<CanvasRenderer>().SetAlpha(alpha);
        };
        setAlpha(Text.gameObject);
        setAlpha(Background.gameObject);
    }

    public void Init(string tipText, int maxWidth, float appearTime, float fadeInTime, float fadeOutTime, Position pos, GameObject parent)
    {
        TTUtil.SetWidgetText(Text.gameObject, tipText);
        UpdateHorizontalFit(gameObject, Text.gameObject, maxWidth);
        _target = parent;
        _appearDelay = appearTime;
        // Both fade values are used as rates in alpha per second: 8 reaches full opacity in 0.125
        // seconds.
        _fadeInSpeed = fadeInTime;
        _fadeOutSpeed = fadeOutTime;
        _position = pos;
        UpdatePosition();
        Show(false);
    }

    public void UpdateText(string tipText)
    {
        TTUtil.SetWidgetText(Text.gameObject, tipText);
    }
    private void UpdatePosition()
    {
        TTUtil.PopupUpdatePosition(gameObject, _target, Background.gameObject, (int) _position);
    }

    private void Update()
    {
        // Alpha starts at 0, so if OnMouseEnter has not been called before the first Update, the
        // widget is destroyed at once.
        if (_target == null ||  !_target.activeInHierarchy || !_mouseInside)
        {
            if (_alpha > 0)
            {
                _alpha -= (Time.deltaTime * _fadeOutSpeed);
                UpdateAlpha(_alpha);
            }
            else
            {
                Destroy(gameObject);
            }
        }
        else
        {
            if (_prevMousePos != Input.mousePosition)
                _mouseMoveTimestamp = Time.time;

            // Moving the mouse restarts the delay, but once alpha is above 0 the tooltip keeps
            // fading in even while the mouse moves.
            if (_alpha > 0 || Time.time - _mouseMoveTimestamp > _appearDelay)
            {
                Show(true);
                UpdatePosition();
                // Applies the alpha from before this frame's increase, so the first visible frame
                // is fully transparent.
                UpdateAlpha(_alpha);
                _alpha = Mathf.Min(1.0f, _alpha + (Time.deltaTime * _fadeInSpeed));
            }
        }
        _prevMousePos = Input.mousePosition;
    }
}
