/*
 * Pulses the colors of the materials under this object's renderers toward a fixed color and
 * restores them when stopped. Pulse captures each material's original color on its first call,
 * then sets a flag that Update reads every frame to compute a sine-based blend factor. Disabling
 * restores the captured colors through the same SetColors path with factor zero.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Common.UI
{
    public class ColorPulseHighlight : MonoBehaviour
    {
        private bool _pulse;
        private Dictionary<Material, Color> _originalColors;

        private void Initialize()
        {
            _originalColors = new Dictionary<Material, Color>();

            // Renderers or materials added after the first Pulse call are never captured.
            foreach (Renderer renderer in GetComponentsInChildren<Renderer>())
            {
                foreach (Material material in renderer.materials)
                {
                    if (material.HasProperty("_Color"))
                    {
                        _originalColors[material] = material.color;
                    }
                    else
                    {
                        Debug.LogWarning($"Renderer '{renderer.name}' has a material '{material.name}' with no '_Color' property");
                    }
                }
            }
        }

        public void Pulse(bool enable)
        {
            if(_originalColors==null)
                Initialize();
            
            _pulse = enable;

            if (!_pulse)
            {
                SetColors(0);
            }
        }

        private void Update()
        {
            if (_pulse)
            {
                // The factor oscillates between 0 and 1 at 9 rad/s, about 1.43 cycles per second.
                var factor = 0.5f + Mathf.Sin(Time.time * 9.0f) * 0.5f;
                SetColors(factor);
            }
        }

        private void SetColors(float factor)
        {
            foreach (var pair in _originalColors)
            {
                Color diffColor = Color.Lerp(pair.Value, new Color(1, 0.33f, 0, 0), factor);
                pair.Key.color = diffColor;
            }
        }
    }
}
