/*
 * Empty subclass of GameView that adds no members or overrides.
 */
using Base.View;

namespace Base.UI.Test
{
    public class UITestGameView : GameView
    {
    }
}
