using PhoenixPoint.Common.Utils;
using PhoenixPoint.Common.View.ViewModules;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
    /// <summary>
    /// Shows one modal over the geoscape. The modal's result finishes the view's queued switch
    /// (leaving the state and letting the next queued one show), then reaches the dialog handler,
    /// and the view is told that the modal closed.
    /// </summary>
    public class UIStateGeoModal : GeoscapeViewState
    {
        public readonly ModalType ModalType;

        public readonly object ModalData;

        private readonly DialogCallback _dialogHandler;

        private bool _finished;

        protected override bool ProcessBackToPreviousState => false;

        private UIModuleModal _modalModule => _commonModules.ModalModule;

        public UIStateGeoModal(ModalType modalType, DialogCallback dialogHandler, object modalData)
        {
            ModalType = modalType;
            _dialogHandler = dialogHandler;
            ModalData = modalData;
        }

        protected override void EnterState()
        {
            Context.View.SetInputState("GeoModal");
            Debug.Log("Geoscape UI State: UIStateGeoModal " + ModalType);
            _modalModule.Show(ModalType, FinishDialog, ModalData);
        }

        protected override void ExitState()
        {
            base.ExitState();
            _modalModule.Hide(ModalType);
        }

        /// <summary>
        /// Only the first result counts.
        /// </summary>
        public void FinishDialog(ModalResult result)
        {
            if (_finished)
            {
                return;
            }
            _finished = true;
            Context.View.FinishQueriedState();
            _dialogHandler?.Invoke(result);
            Context.View.ModalClosed(ModalType);
        }
    }
}
