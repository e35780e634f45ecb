using Base.Core;
using Base.Defs;
using UnityEngine;
using Base.Platforms.Epic;
using Base.Utils.Dbg;

namespace Base.Platforms
{
    /// <summary>
    ///     Class wrapper for all platform services.
    /// </summary>
    [DefaultExecutionOrder(-145)] // want to do this before most managers (as they may want to temporarily disable saving / show startup overlays)
    public class PlatformComponent : DefineableBehavior
    {
        public PlatformComponentDef PlatformComponentDef => this.Def<PlatformComponentDef>();

        public Platform Platform { get; private set; }

        public override void Initialize()
        {
            base.Initialize();
            // Only logs the starting quality level for diagnostics.
            Diag.LogMessage("Initial quality settings set to " + QualitySettings.names[QualitySettings.GetQualityLevel()]);
            // Achievements, input and presence read this Platform in their own Init, so it must be
            // created before they start.
            Platform = this.CreatePlatform();
            Platform.Init();
        }

        public override void Done()
        {
            base.Done();
            // Guards against Done running when Initialize never assigned a platform.
            if (Platform != null)
                Platform.Done();
        }

        private Platform CreatePlatform()
        {
            return new PlatformEpic();
        }
    }
}
