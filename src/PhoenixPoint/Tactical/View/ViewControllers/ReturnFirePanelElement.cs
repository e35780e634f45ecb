/*
 * Shows one enemy's name and its return-fire hit chance as a percentage, for example 45 becomes
 * "45%".
 */
using Base.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewControllers
{
    public class ReturnFirePanelElement : MonoBehaviour
    {
        [Bind] private Text _hitPercentage;
        private Text _enemyName;

        public void SetReturnFireElement(string enemyName, int hitChance)
        {
            // Binding and the name lookup run on every call rather than once. The name goes to the
            // Text on this object itself.
            Binder.BindFields(this, null);
            _enemyName = GetComponent<Text>();
            _enemyName.text = enemyName;
            _hitPercentage.text = $"{hitChance}%";
        }
    }
}
