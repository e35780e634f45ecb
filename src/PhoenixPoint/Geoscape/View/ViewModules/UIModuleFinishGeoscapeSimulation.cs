/*
 * Declares a serializable UI module with no members beyond its UIModuleBehavior base.
 */
using Base.UI;
using PhoenixPoint.Geoscape.View;

using UnityEngine;


namespace PhoenixPoint.Geoscape.View.ViewModules
{
    [System.Serializable]
    public class UIModuleFinishGeoscapeSimulation : UIModuleBehavior
    {

    }
}
