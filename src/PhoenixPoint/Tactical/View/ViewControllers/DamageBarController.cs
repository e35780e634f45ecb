/*
 * Sizes a horizontal health bar by setting its current-value child to a fraction of the bar's own
 * width. A second, inflicted child can show a damage preview behind it.
 */
using Base.UI;
using Base.Utils;
using UnityEngine;

namespace PhoenixPoint.Tactical.View.ViewControllers
{
    public class DamageBarController : MonoBehaviour
    {
        [Bind(Name = "DamageBar_Current")]
        private GameObject _current;
        [Bind(Name = "DamageBar_Inflicted", Disabled = true)]
        private GameObject _inflicted;

        public void Awake()
        {
            Binder.BindFields(this);
        }

        /// <summary>
        /// The width is current/total of the bar width, so 30 of 60 on a 200-unit bar gives 100.
        /// The child's height is kept.
        /// </summary>
        public void SetHealth(float current, float total)
        {
            _inflicted.SetActive(value: false);
            float width = base.gameObject.GetComponent<RectTransform>().rect.width;
            RectTransform currentRect = _current.GetComponent<RectTransform>();
            currentRect.sizeDelta = new Vector2(current / total * width, currentRect.rect.height);
        }

        /// <summary>
        /// The inflicted child spans the health before damage and the current child spans what
        /// remains, so the gap between them marks the predicted loss. For example, 60 total, 30
        /// current and 10 damage on a 200-unit bar gives widths of 100 and about 66.7.
        /// </summary>
        public void SetDamagePrediction(float current, float damage, float total)
        {
            _inflicted.SetActive(value: true);
            float width = base.gameObject.GetComponent<RectTransform>().rect.width;
            RectTransform inflictedRect = _inflicted.GetComponent<RectTransform>();
            inflictedRect.sizeDelta = new Vector2(current / total * width, inflictedRect.rect.height);
            RectTransform currentRect = _current.GetComponent<RectTransform>();
            currentRect.sizeDelta = new Vector2((current - damage) / total * width, currentRect.rect.height);
        }
    }
}
