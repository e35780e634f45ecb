using Base.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Common.UI
{
	/// <summary>
	/// Shows a random tip on the loading screen while a level loads.
	/// </summary>
	public class LoadingTipsController : MonoBehaviour
	{
		public Text TipText;
		public LocalizedTextBind[] Tips;

		/// <summary>
		/// Does nothing without a text field or tips.
		/// </summary>
		public void SetTip()
		{
			if (TipText == null || Tips == null || Tips.Length == 0)
			{
				return;
			}

			TipText.text = Tips[Random.Range(0, Tips.Length)].Localize();
			TipText.gameObject.SetActive(true);
		}

		public void HideTip()
		{
			if (TipText != null)
			{
				TipText.gameObject.SetActive(false);
			}
		}
	}
}
