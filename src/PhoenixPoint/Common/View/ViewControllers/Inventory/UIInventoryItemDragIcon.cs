/*
 * Draws the icon of an inventory item while it is dragged and moves it with the pointer every
 * frame. OnMenuEnter must run first: it caches the Image and Canvas that every other method uses
 * and leaves the icon hidden and idle. BeginDrag and EndDrag bracket one drag, and Update follows
 * the mouse, or the free cursor object while that cursor is active.
 */
using ValneTix.ConsoleCursors;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewControllers.Inventory
{
    public class UIInventoryItemDragIcon : MonoBehaviour
    {
        /// <summary>
        /// Components are fetched only once; the GameObject stays active while only the Canvas is
        /// hidden, so Update keeps running.
        /// </summary>
        public void OnMenuEnter()
        {
            if (this._image == null)
            {
                this._image = base.GetComponent<Image>();
            }
            if (this._canvas == null)
            {
                this._canvas = base.GetComponent<Canvas>();
            }
            base.gameObject.SetActive(true);
            this._canvas.enabled = false;
            this.EndDrag();
        }

        public bool GetEnabled()
        {
            return this._canvas.enabled;
        }

        public void SetEnabled(bool enabled)
        {
            this._canvas.enabled = enabled;
        }

        public Sprite GetIcon()
        {
            return this._image.sprite;
        }

        public void SetIcon(Sprite icon)
        {
            this._image.sprite = icon;
        }

        public Vector3 GetPosition()
        {
            return base.transform.position;
        }

        public bool IsBeingDragged()
        {
            return this._isBeingDragged;
        }

        public void BeginDrag(UIInventorySlot slot)
        {
            // The component converts to bool through Unity's object check, which is true for a
            // live component, so this shows the icon.
            this.SetEnabled(this);
            this.SetIcon(slot.Item.ItemDef.ViewElementDef.InventoryIcon);
            this._isBeingDragged = true;
            // Under the free cursor the icon is enlarged to 1.5 times; EndDrag sets the scale back
            // to one.
            if (FreeCursorController.ActiveInstance != null && FreeCursorController.ActiveInstance.IsFreeCursorActive())
            {
                base.transform.localScale = this._draggedControllerScale;
            }
        }

        public void EndDrag()
        {
            this.SetEnabled(false);
            this._isBeingDragged = false;
            base.transform.localScale = Vector3.one;
        }

        public void Update()
        {
            if (!this._isBeingDragged)
            {
                return;
            }
            if (FreeCursorController.ActiveInstance == null || !FreeCursorController.ActiveInstance.IsFreeCursorActive())
            {
                base.transform.position = Input.mousePosition;
                return;
            }
            base.transform.position = FreeCursorController.ActiveInstance.CursorObject.transform.position;
        }

        private Image _image;

        private Canvas _canvas;

        private bool _isBeingDragged;

        private Vector3 _draggedControllerScale = new Vector3(1.5f, 1.5f, 1.5f);
    }
}
