/*
 * Value type for one input event: its name, event kind, device type, and axis value and change
 * flag.
 */
using UnityEngine;

namespace Base.Input
{
    public struct InputEvent
    {
        public string Name;
        public InputEventType Type;
        public InputType InputType;
        public float AxisValue;
        public bool AxisChanged;
    }
}
