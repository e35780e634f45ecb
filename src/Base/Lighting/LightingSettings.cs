/*
 * Scene component that names the lighting def for its scene. Initialize tags its GameObject so
 * FindInScene can locate it, and LightingManager reads the def from the component it finds. A
 * console command can swap the def on that component, have the manager apply it, and then refresh
 * reflection probes.
 */
using Base.Core;
using Base.Defs;
using Base.UI;
using Base.Utils.GameConsole;
using PhoenixPoint.Tactical;
using System.Linq;
using UnityEngine;

namespace Base.Lighting
{
    [RequireComponent(typeof(LightingSettingsUpdater))]
    public class LightingSettings : DefineableBehavior
    {
        public const string Tag = "LightingSettings";

        public LightingSettingsDef LightingSettingsDef => this.Def<LightingSettingsDef>();

        public override void Initialize()
        {
            base.Initialize();
            // Without this tag FindInScene cannot see the component.
            this.gameObject.tag = Tag;
        }

        /// <summary>
        /// Returns the LightingSettings on an active object carrying the tag, or null when no such
        /// object exists.
        /// </summary>
        public static LightingSettings FindInScene()
        {
            return GameObject.FindGameObjectWithTag(Tag)?.GetComponent<LightingSettings>();
        }

        [ConsoleCommand(Command = "set_lighting", Description = "Set scene lighting Def")]
        public static void ConsoleCall(IConsole console, string args)
        {
            var defsOfType = GameUtl.Game()?.GetComponent<DefRepository>()?.GetAllDefs<LightingSettingsDef>();
            if (defsOfType != null)
            {
                LightingSettingsDef lightingSettingsDef = null;

                // arg can be index or search string
                int idx = 0;
                // A whole-number argument is an index wrapped by the def count, so with 5 defs the
                // argument 7 picks index 2. Any other text picks the first def whose asset name
                // contains it, ignoring case.
                bool success = int.TryParse(args, out idx);
                if (success)
                {
                    var cache = defsOfType.ToList();
                    lightingSettingsDef = cache[idx % cache.Count];
                }
                else
                {
                    foreach (var lsd in defsOfType)
                    {
                        if (lsd.name.IndexOf(args, System.StringComparison.OrdinalIgnoreCase) > -1)
                        {
                            lightingSettingsDef = lsd;
                            break;
                        }
                    }
                }

                if (lightingSettingsDef != null)
                {
                    LightingSettings lightingSettings = LightingSettings.FindInScene();
                    // The def is stored on the scene component before applying, so later calls
                    // that read the scene reach the same def.
                    lightingSettings.BaseDef = lightingSettingsDef;

                    LightingManager lightingManager = GameUtl.GameComponent<LightingManager>();
                    // The call is not forced, so reapplying the def already in place does nothing;
                    // in play mode the transform passed here is ignored in favor of the default
                    // root.
                    lightingManager.SetLighting(lightingSettings.LightingSettingsDef, lightingSettings.transform);

                    GameObject.FindObjectOfType<ReflectionProbeSettings>()?.ProcessReflectionProbes();
                }
                else
                {
                    console.WriteLine("Operation Failed: Couldn't find matching LightingSettingsDef");
                }
            }
            else
            {
                console.WriteLine("Error: Couldn't collect lighting defs!");
            }
        }
    }
}
