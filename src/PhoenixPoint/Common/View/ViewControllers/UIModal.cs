/*
 * A modal dialog shown with Show and closed with Hide. Show stores the data and callback,
 * activates the object, raises OnModalShow and then notifies each IModalHandler component on the
 * same object. Confirm, Close and Cancel pass a ModalResult to the stored callback but do not hide
 * the modal. Hide clears the data and callback, deactivates the object and raises OnModalHide.
 */
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Geoscape.View.ViewControllers.Modal;
using UnityEngine;

namespace PhoenixPoint.Common.View.ViewControllers
{
	public class UIModal : MonoBehaviour
	{
		public delegate void ModalShowHandler();

		public object Data { get; private set; }

		public bool DisableCancel;
		
		private DialogCallback _handler;

		public event ModalShowHandler OnModalShow;

		public event ModalShowHandler OnModalHide;
		public virtual void Show(DialogCallback handler, object data)
		{
			Data = data;
			_handler = handler;
			base.gameObject.SetActive(value: true);
			this.OnModalShow?.Invoke();
			IModalHandler[] components = GetComponents<IModalHandler>();
			foreach (IModalHandler modalHandler in components)
			{
				modalHandler.ModalShowHandler(this);
			}
		}
		public virtual void Hide()
		{
			Data = null;
			_handler = null;
			base.gameObject.SetActive(value: false);
			this.OnModalHide?.Invoke();
		}
		public bool IsShown()
		{
			// Only the object's own active flag is checked, so a modal under an inactive parent
			// still reports as shown.
			return base.gameObject.activeSelf;
		}

		public void Confirm()
		{
			Invoke(ModalResult.Confirm);
		}

		public void Close()
		{
			Invoke(ModalResult.Close);
		}

		public void Cancel()
		{
			Invoke(ModalResult.Cancel);
		}

		private void Invoke(ModalResult res)
		{
			// After Hide, or when Show was given no callback, the result methods do nothing.
			if (_handler == null)
			{
				return;
			}
			_handler(res);
		}
	}
}
