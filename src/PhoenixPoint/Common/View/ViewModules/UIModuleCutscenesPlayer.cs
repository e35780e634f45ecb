/*
 * Holds a linked video playback controller for other code to use; it has no behavior of its own.
 */
using Base.UI;

namespace PhoenixPoint.Common.View.ViewModules
{
    public class UIModuleCutscenesPlayer : UIModuleBehavior
    {
        [LinkableUIAsset]
        public Base.UI.VideoPlayback.VideoPlaybackController VideoPlayer;
    }
}
