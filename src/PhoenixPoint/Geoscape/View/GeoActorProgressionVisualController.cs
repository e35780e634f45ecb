/*
 * Drives a shader progress bar on the Progress object across the span from Start to End. Awake
 * caches the renderer, so it must run before SetProgression. SetProgression stores the span and
 * timing, caches its length in minutes and assigns two colors, swapped when InvertProgression is
 * set. Update then writes the elapsed fraction into _Progress every frame.
 */
using Base.Core;
using Base.UI;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View
{
    public class GeoActorProgressionVisualController : MonoBehaviour
    {
        public GameObject Progress;

        private MeshRenderer _progressRenderer;

        public UIColorsDef ProgressColor;

        private float _progressMinutes;
        public bool InvertProgression = false;

        public TimeUnit Start { get; private set; }

        public TimeUnit End { get; private set; }

        public Timing Timing { get; private set; }

        public float Progression
        {
            get
            {
                // This returns 0 until a positive span is set, so Timing is never read before
                // setup. A zero or reversed span also gives 0.
                if (!(_progressMinutes > 0f))
                {
                    return 0f;
                }
                // The result is not clamped: 90 minutes elapsed in a 60-minute span gives 1.5.
                return (float)((Timing.Now - Start).TimeSpan.TotalMinutes / _progressMinutes);
            }
        }

        public void Awake()
        {
            _progressRenderer = Progress.GetComponent<MeshRenderer>();
        }

        public void SetProgression(TimeUnit start, TimeUnit end, Timing timing)
        {
            Timing = timing;
            Start = start;
            End = end;
            _progressMinutes = (float)(End - Start).TimeSpan.TotalMinutes;
            _progressRenderer.material.SetColor("_SecondColor", InvertProgression ? ProgressColor.PrimaryUIColor : ProgressColor.SecondaryUIColor);
            _progressRenderer.material.SetColor("_FirstColor", InvertProgression ? ProgressColor.SecondaryUIColor : ProgressColor.PrimaryUIColor);
            RefreshVisuals();
        }

        private void Update()
        {
            RefreshVisuals();
        }

        private void RefreshVisuals()
        {
            float progression = InvertProgression ? 1-Progression : Progression;
            _progressRenderer.material.SetFloat("_Progress", progression);
        }
    }
}
