// Stand-in of the engine maker's post-processing stack (UnityEngine.Rendering.PostProcessing): effect settings, their overridable parameters, and the effects the game toggles.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessEffectSettings : ScriptableObject
    {
        public BoolParameter enabled = new BoolParameter { value = true };
    }

    /// <summary>
    /// There is no overrideState flag here, unlike the post-processing stack.
    /// </summary>
    [Serializable]
    public class ParameterOverride<T>
    {
        public T value;

        public static implicit operator T(ParameterOverride<T> prop) => prop.value;
    }

    [Serializable]
    public sealed class BoolParameter : ParameterOverride<bool>
    {
    }

    /// <summary>
    /// The effects here have no parameters besides enabled.
    /// </summary>
    public sealed class AmbientOcclusion : PostProcessEffectSettings
    {
    }

    public sealed class Bloom : PostProcessEffectSettings
    {
    }

    public sealed class DepthOfField : PostProcessEffectSettings
    {
    }

    public sealed class LensDistortion : PostProcessEffectSettings
    {
    }

    public sealed class ScreenSpaceReflections : PostProcessEffectSettings
    {
    }

    public sealed class ChromaticAberration : PostProcessEffectSettings
    {
    }
}
