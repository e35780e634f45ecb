/*
 * Builds a bar 100 wide with two child segments named as the controller expects. When the
 * DamageBarController is added, it binds both of them by name. A health prediction sets the
 * inflicted segment to health before the hit and the current segment to health after it. SetHealth
 * hides the inflicted segment again.
 */
using PhoenixPoint.Tactical.View.ViewControllers;
using UnityEngine;
using Xunit;

namespace Tests.TacticalView
{
    public class DamageBarTests
    {
        [Fact]
        public void PredictedLossIsTheGapBetweenTheInflictedAndCurrentSegments()
        {
            GameObject bar = new GameObject("DamageBar", typeof(RectTransform));
            ((RectTransform)bar.transform).sizeDelta = new Vector2(100f, 10f);
            RectTransform current = Segment("DamageBar_Current", bar);
            RectTransform inflicted = Segment("DamageBar_Inflicted", bar);
            inflicted.gameObject.SetActive(false);
            // Awake binds both segments by name, the inactive one too.
            DamageBarController controller = bar.AddComponent<DamageBarController>();

            // Health 8 of 10 sets inflicted to 8/10 × 100 = 80. The loss of 3 leaves 5, so current
            // is 50 wide.
            controller.SetDamagePrediction(8f, 3f, 10f);
            Assert.True(inflicted.gameObject.activeSelf);
            Assert.Equal(80f, inflicted.sizeDelta.x, 3);
            Assert.Equal(50f, current.sizeDelta.x, 3);

            // Health 5 of 10 sets current to 50, and the inflicted segment is hidden.
            controller.SetHealth(5f, 10f);
            Assert.False(inflicted.gameObject.activeSelf);
            Assert.Equal(50f, current.sizeDelta.x, 3);
        }

        private static RectTransform Segment(string name, GameObject bar)
        {
            GameObject segment = new GameObject(name, typeof(RectTransform));
            segment.transform.SetParent(bar.transform);
            return (RectTransform)segment.transform;
        }
    }
}
