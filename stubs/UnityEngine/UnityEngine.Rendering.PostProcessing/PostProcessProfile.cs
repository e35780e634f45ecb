// Stand-in of the engine maker's post-processing stack (UnityEngine.Rendering.PostProcessing PostProcessProfile): a profile asset that holds its effects' settings.
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            foreach (PostProcessEffectSettings s in settings)
            {
                if (s is T t)
                {
                    outSetting = t;
                    return true;
                }
            }
            outSetting = null;
            return false;
        }

        public bool HasSettings<T>() where T : PostProcessEffectSettings => TryGetSettings(out T _);

        /// <summary>
        /// The post-processing stack throws when the profile already has an effect of this type.
        /// Here a second one is added.
        /// </summary>
        public T AddSettings<T>() where T : PostProcessEffectSettings
        {
            T effect = CreateInstance<T>();
            settings.Add(effect);
            return effect;
        }

        internal PostProcessProfile Copy()
        {
            PostProcessProfile copy = CreateInstance<PostProcessProfile>();
            copy.name = name;
            foreach (PostProcessEffectSettings s in settings) copy.settings.Add(Instantiate(s));
            return copy;
        }
    }
}
