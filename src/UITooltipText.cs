/*
 * Creates a tooltip widget from a prefab the first time the pointer enters this object, and passes
 * later enter, exit and text updates on to the widget's UITooltip. The widget is placed under the
 * outermost canvas above this object, or under a named canvas in the scene, and receives the
 * configured text, width, timing and side. It destroys itself after fading out, and the next enter
 * then creates a new one.
 */
using Base.UI;
using PhoenixPoint.Common.Game;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

// The main tooltip class is used in the UITooltip prefab instances. This component is used as a landmark in a scene, like:
//
// myButton
//     |
//  TooltipScript 
//     |
//   uiTooltip instance or null
public class UITooltipText : MonoBehaviour, IPointerExitHandler, IEventSystemHandler, IPointerEnterHandler
{
    [FormerlySerializedAs("PreferredWidth")]
    public int MaxWidth = 140;
    public UITooltip.Position Position;
    public float AppearTime = .4f;
    public float FadeInTime = 8;
    public float FadeOutTime = 8;
    [TextArea]
    public string TipText = ">>> This is a tooltip placeholder text <<<";
    public Base.UI.LocalizedTextBind TipKey; 

    /// <summary>
    /// Shared by all instances: the prefab is loaded from Resources once, and the counter names the
    /// widgets __tooltip__0, __tooltip__1 and so on.
    /// </summary>
    private static GameObject _widgetPrefab;
    private static int _nameCounter;
    private GameObject _widget;

    public Color TextColor;

    private GameObject GetWidgetPrefab()
    {
        if (_widgetPrefab == null)
            _widgetPrefab = Resources.Load("Interface/UI_Prefabs/UI_Tooltip") as GameObject;
        return _widgetPrefab;
    }

    public void OnMouseExit()
    {
        if(_widget != null)
            _widget.GetComponent<UITooltip>().OnMouseExit();
    }

    public void OnMouseEnter()
    {
        // A widget that has destroyed itself compares equal to null here, so a new one is created.
        if (_widget == null)
        {
            GameObject canvas = TTUtil.GetRootCanvas(gameObject);
            if (canvas == null)
                canvas = TTUtil.FindCanvasInScene();
            _widget = TTUtil.CloneWidget(GetWidgetPrefab(), "__tooltip__" + _nameCounter++, canvas);
            if (TipKey != null && !string.IsNullOrEmpty(TipKey.LocalizationKey))
            {
                // A non-empty localization key replaces TipText, and the localized text stays in
                // the field afterwards.
                TipText = TipKey.Localize();
            }
            _widget.GetComponent<UITooltip>().Init(TipText, MaxWidth, AppearTime, FadeInTime, FadeOutTime, Position, gameObject);

            // The default Color has alpha 0, so an unset TextColor keeps the prefab's text color.
            if (TextColor.a > 0)
            {
                _widget.GetComponent<UITooltip>().Text.color = TextColor;
            }
        }
        _widget.GetComponent<UITooltip>().OnMouseEnter();
    }

    // UI Events
    public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
    {
        OnMouseEnter();
    }

    public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
    {
        OnMouseExit();
    }

    public void UpdateText(string tipText)
    {
        if (_widget != null)
            _widget.GetComponent<UITooltip>().UpdateText(tipText);
    }

    // deprecated UI events (NGUI)
    private void OnHover(bool isOver)
    {
        if (isOver)
        {
            OnMouseEnter();
        }
        else
        {
            OnMouseExit();
        }
    }
    private void OnPress(bool down)
    {
        // Any press hides the tooltip.
        OnMouseExit();
    }

    private void Awake()
    {
    }
}
