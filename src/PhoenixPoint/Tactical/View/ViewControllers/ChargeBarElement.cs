/*
 * Toggles a single charge indicator between a full and an empty image. After either call exactly
 * one of the two is active.
 */
using Base.UI;
using Base.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewControllers
{
    public class ChargeBarElement : MonoBehaviour
    {
        [Bind] private Image _full;
        [Bind] private Image _empty;

        private void Awake()
        {
            // Fields marked Bind are filled here by Binder, so calling SetFull or SetEmpty before
            // Awake would find them unset.
            Binder.BindFields(this, null);
        }

        public void SetFull()
        {
            _full.gameObject.SetActive(true);
            _empty.gameObject.SetActive(false);
        }

        public void SetEmpty()
        {
            _full.gameObject.SetActive(false);
            _empty.gameObject.SetActive(true);
        }
    }
}
