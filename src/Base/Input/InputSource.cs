namespace Base.Input
{
    public enum InputSource
    {
        /// <summary>
        /// Key is zero and therefore the default source.
        /// </summary>
        Key, // Keyboard/mouse button
        AxisTriggerPositive, // Axis, extract triggers as positive only
        AxisTriggerNegative, // Axis, extract triggers as negative only
        Axis, // Axis or any key bound to axis
        KeyCode = Key
    }
}
