/*
 * Fades a darkness object out and then turns it off. OnEnable gathers the MeshRenderers on this
 * object and its children, plus the first PostProcessVolume found among them. FadeOutCrt is then
 * stepped once per frame: it writes the same alpha to each renderer's "_Transparency" property and
 * to the volume's weight, lowering the alpha from 1 toward 0.
 */
using System.Collections.Generic;
using Base;
using Base.Core;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace PhoenixPoint.Tactical.Levels
{
    [RequireComponent(typeof(MeshRenderer))]
    public class DarknessComponent : MonoBehaviour
    {
        public DarknessObjectType DarknessObjectType;

        private static readonly int _transparencyProperty = Shader.PropertyToID("_Transparency");
        private HashSet<MeshRenderer> _relatedRenderers = new HashSet<MeshRenderer>();
        private PostProcessVolume _postProcessing;
        
        private void OnEnable()
        {
            Init();
        }
        
        private void Init()
        {
            // Clearing first means that enabling the object again rebuilds the renderer set rather
            // than adding to the old one.
            _relatedRenderers.Clear();
            Global.AddRange(_relatedRenderers, transform.GetComponentsInChildren<MeshRenderer>());
            _postProcessing = GetComponentInChildren<PostProcessVolume>();
        }

        public IEnumerator<NextUpdate> FadeOutCrt()
        {
            var alpha = 1f;
            while (alpha > 0)
            {
                foreach (var renderer in _relatedRenderers)
                {
                    // Unity's renderer.material gives each renderer its own material instance, so
                    // the fade does not touch shared materials.
                    var material = renderer.material;
                    if (material.HasProperty("_Transparency"))
                    {
                        material.SetFloat(_transparencyProperty, alpha);
                    }
                }
                _postProcessing.weight = alpha;
                
                // Alpha drops by one unit per second of frame time. At 60 fps that is about 0.0167
                // per frame, so the fade lasts about 60 frames. The frame that takes alpha to 0 or
                // below ends the loop before that value is written.
                alpha -= Time.deltaTime * 1;
                yield return NextUpdate.NextFrame;
            }
            gameObject.SetActive(false);
            yield return NextUpdate.Never;
        }
    }
}
