using System;

namespace Base.Input
{
    /// <summary>
    /// A named game action and the key chords that trigger it; an axis action reads a value from
    /// its chord's last key.
    /// </summary>
    [Serializable]
    public class InputAction
    {
        public string Name;
        public bool IsAxis;
        public InputChord[] Chords = new InputChord[0];
    }
}
