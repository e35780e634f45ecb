/*
 * Empty GameViewDef subclass that the Unity editor's Create menu can make as an asset.
 */
using UnityEngine;
using Base.View;

namespace Base.UI.Test
{
    [CreateAssetMenu(fileName = "UITestGameViewDef", menuName = "Defs/UI/UITestGameView")]
    public class UITestGameViewDef : GameViewDef
    {
    }
}
