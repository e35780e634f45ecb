/*
 * Looks up the Surface Blender shaders by name and caches each one in a static field on first
 * access. The lookup repeats on each access while the cached value is still null. Shader.Find
 * returns null for a shader that is not in the build, so callers should expect null.
 */
using UnityEngine;

namespace UnityTools.SurfaceBlender {
    public static class ShaderLib {
        private static Shader _sb_standard;
        private static Shader _sb_blit;
        private static Shader _sb_brush;
        private static Shader _sb_render;
        private static Shader _sb_controlBuilder;

        /// <summary>
        /// ValidRuntimeSetup compares a material's shader with this value, so if it is null,
        /// runtime surface queries fail their setup check.
        /// </summary>
        public static Shader SB_Standard {
            get {
                if (_sb_standard == null)
                    _sb_standard = Shader.Find("Surface Blender/SB Standard");

                return _sb_standard;
            }
        }

        public static Shader SB_Blit_Normal {
            get {
                if (_sb_blit == null)
                    _sb_blit = Shader.Find("Hidden/SB Blit Normal");

                return _sb_blit;
            }
        }

        public static Shader SB_Brush {
            get {
                if (_sb_brush == null)
                    _sb_brush = Shader.Find("Hidden/SB Brush");

                return _sb_brush;
            }
        }

        public static Shader SB_RenderObject {
            get {
                if (_sb_render == null)
                    _sb_render = Shader.Find("Hidden/SB Render Object");

                return _sb_render;
            }
        }

        public static Shader SB_ControlMapBuilder {
            get {
                if (_sb_controlBuilder == null)
                    _sb_controlBuilder = Shader.Find("Hidden/SB Control Map Builder");

                return _sb_controlBuilder;
            }
        }
    }
}
