/*
 * Reasons a state stack changes: clear, push or pop.
 */
using Base.Core;
using Base.Input;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Base.UI
{
    public enum StateStackSwitchReason
    {
        Clear, Push, Pop
    }
}
