/*
 * A Scrollbar that raises OnBeginDragEvent after the base begin-drag handling, and OnEndDragEvent
 * when a drag ends, so other code can react to the user dragging it.
 */
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewControllers;

public class BaseScrollRectHandler : Scrollbar, IEndDragHandler, IEventSystemHandler
{
    public Action OnBeginDragEvent;

    public Action OnEndDragEvent;

    public override void OnBeginDrag(PointerEventData eventData)
    {
        base.OnBeginDrag(eventData);
        this.OnBeginDragEvent?.Invoke();
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        this.OnEndDragEvent?.Invoke();
    }
}
