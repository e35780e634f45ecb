/*
 * Keeps a configured list of modal dialogs, each keyed by a ModalType, and opens or closes one by
 * its type. Every modal's GameObject is deactivated once, either in Start or on the first Show or
 * Hide, so a call that arrives before Start still finds the modals reset first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.UI;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Common.View.ViewControllers;

namespace PhoenixPoint.Common.View.ViewModules
{
    public class UIModuleModal : UIModuleBehavior
    {
        public List<ModalData> AvailableModals;

        private bool _initialized;

        public bool IsCancelDisabled
        {
            get
            {
                // True when at least one currently shown modal has DisableCancel set; hidden
                // modals are ignored.
                return AvailableModals.Where(md => md.Modal.IsShown()).Any(md => md.Modal.DisableCancel);
            }
        }

        public void Start()
        {
            if (_initialized)
                return;
            Init();
        }

        private void Init()
        {
            foreach (ModalData availableModal in AvailableModals)
                availableModal.Modal.gameObject.SetActive(false);
            _initialized = true;
        }

        public void Show(ModalType modal, DialogCallback handler, object modalData)
        {
            if (!_initialized)
                Init();
            AvailableModals.Find(m => m.Type == modal).Modal.Show(handler, modalData);
        }

        public void Hide(ModalType modal)
        {
            if (!_initialized)
                Init();
            AvailableModals.Find(m => m.Type == modal).Modal.Hide();
        }

        [Serializable]
        public struct ModalData
        {
            public ModalType Type;
            public UIModal Modal;
        }
    }
}
