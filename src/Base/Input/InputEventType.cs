/*
 * Kinds of input event. None is the zero default.
 */
using Base.Defs;
using UnityEngine;
using UnityEngine.AI;

namespace Base.Input
{
    public enum InputEventType
    {
        None,
        Pressed,
        Released,
        AxisUpdate,
        InputTypeChanged
    }
}
