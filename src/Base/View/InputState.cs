/*
 * Named group of input sets, selected by name through GameView.SetInputState.
 */
using System;
using Base.Input;

namespace Base.View
{
    [Serializable]
    public class InputState
    {
        public string Name;
        public InputSetDef[] InputSets;
    }
}
