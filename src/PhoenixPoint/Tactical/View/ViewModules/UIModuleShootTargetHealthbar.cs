/*
 * Fills the shoot-target panel's damage prediction line from localized format strings. It shows
 * one rounded damage value when the minimum and maximum agree, or a min–max range otherwise,
 * followed by the shot count, all in upper case.
 */
using Base.UI;
using Base.Utils.Maths;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewModules
{
	public class UIModuleShootTargetHealthbar : UIModuleBehavior
	{
		public GameObject ModulePanel;

		public Text TargetNameText;

		public HealthbarUIActorElement HealthBar;

		public Text TargetDamagePredictionText;

		[Header("Localization")]
		public LocalizedTextBind DamagePredictionOne;

		public LocalizedTextBind DamagePredictionTwo;

		public LocalizedTextBind NumberOfShots;

		public void ClearDamagePredictionText()
		{
			this.TargetDamagePredictionText.text = string.Empty;
		}

		public void SetDamagePredictionText(float minPossibleDamage, float maxPossibleDamage, int numberOfShots)
		{
			// Values within 1e-5 count as equal: 12.4 and 12.4 give a single "12" through
			// DamagePredictionOne, while 10.6 and 15.2 give 11 and 15 through DamagePredictionTwo.
			string text = Utl.Equals(minPossibleDamage, maxPossibleDamage, 1E-05f)
				? string.Format(this.DamagePredictionOne.Localize(null), Mathf.RoundToInt(maxPossibleDamage))
				: string.Format(this.DamagePredictionTwo.Localize(null), Mathf.RoundToInt(minPossibleDamage), Mathf.RoundToInt(maxPossibleDamage));
			text = text + " " + string.Format(this.NumberOfShots.Localize(null), numberOfShots);
			// Upper-casing applies to the whole line, including the shot-count part.
			this.TargetDamagePredictionText.text = text.ToUpper();
		}
	}
}
