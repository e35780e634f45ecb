/*
 * Displays one stat row in an item tooltip: a name, an optional icon, a value, and an arrow
 * coloured by the sign of a comparison. SetData fills the row from stat data or falls back to
 * Hide, which blanks the row and shows the empty-stat image. SetRawStats fills the row from a name
 * and a number, without an icon.
 */
using Base.UI;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewControllers.Inventory
{
	public class UIInventoryTooltipItemStat : MonoBehaviour
	{
		public void SetData(StatData statData, LocalizedTextBind localization)
		{
			// Null stat data blanks the row's texts and icon rather than deactivating its
			// GameObject, leaving the empty-stat image as a placeholder.
			if (statData == null)
			{
				this.Hide();
				return;
			}
			base.gameObject.SetActive(true);
			this.SetName(localization);
			this.SetIcon(statData.icon);
			this.SetValue(statData.value);
			this.EmptyStatImage.gameObject.SetActive(false);
		}

		public void Hide()
		{
			this.SetName(null);
			this.SetIcon(null);
			this.SetValue(null);
			this.EmptyStatImage.gameObject.SetActive(true);
		}

		public void SetRawStats(LocalizedTextBind statName, float value)
		{
			this.SetName(statName);
			this.SetValue(value);
			this.SetIcon(null);
			this.EmptyStatImage.gameObject.SetActive(false);
		}

		private void SetName(LocalizedTextBind loc)
		{
			this.StatNameTextComp.enabled = (loc != null);
			if (loc == null)
			{
				return;
			}
			this.StatNameTextComp.GetComponent<Localize>().SetTerm(loc.LocalizationKey);
		}

		/// <summary>
		/// Any object is shown through ToString, so a float from SetRawStats appears in its default
		/// ToString form.
		/// </summary>
		private void SetValue(object statValue)
		{
			this.StatValueTextComp.enabled = (statValue != null);
			if (statValue == null)
			{
				return;
			}
			this.StatValueTextComp.text = statValue.ToString();
		}

		private void SetIcon(Sprite icon)
		{
			// The icon image is optional; rows without one skip icon updates.
			if (this.Icon == null)
			{
				return;
			}
			bool enabled = icon != null;
			this.Icon.enabled = enabled;
			this.Icon.sprite = icon;
		}

		public void SetComparisonResult(float result)
		{
			if (this.StatComparisonArrowImageComp == null)
			{
				return;
			}
			// Zero hides the arrow, a negative result shows it red and flipped vertically, and a
			// positive one shows it green and upright. NaN matches none of the checks and leaves
			// the arrow as it was.
			if (result == 0f)
			{
				this.StatComparisonArrowImageComp.enabled = false;
				return;
			}
			if (result < 0f)
			{
				this.StatComparisonArrowImageComp.enabled = true;
				this.StatComparisonArrowImageComp.color = this.ComparisonRedColor;
				this.StatComparisonArrowImageComp.transform.localScale = new Vector3(1f, -1f, 1f);
				return;
			}
			if (result > 0f)
			{
				this.StatComparisonArrowImageComp.enabled = true;
				this.StatComparisonArrowImageComp.color = this.ComparisonGreenColor;
				this.StatComparisonArrowImageComp.transform.localScale = Vector3.one;
			}
		}

		public Text StatNameTextComp;

		public Text StatValueTextComp;

		public Image Icon;

		public Image EmptyStatImage;

		public Image StatComparisonArrowImageComp;

		public Color ComparisonGreenColor = Color.green;

		public Color ComparisonRedColor = Color.red;
	}
}
