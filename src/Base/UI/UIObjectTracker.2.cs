using Base.Core;
using UnityEngine;

namespace Base.UI
{
    public interface UIObjectTrackerHolder
    {
        /// <summary>
        /// Get-only, so users of a holder can read its tracker but cannot replace it.
        /// </summary>
        UIObjectTracker UIObjectTracker
        {
            get;
        }
    }
    
    public interface IUITrackerController
    {
        void SetUITrackerVisible(bool visible);
    }
}
