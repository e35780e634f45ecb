/*
 * Shows a progress bar on a section tab: UpdateProgress sets the fill and activates the bar first
 * if it is hidden, and HideProgressBar and ShowProgressBar toggle the bar's GameObject.
 */
using Base.UI;
using Base.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewControllers
{
	public class SectionTabProgressController : MonoBehaviour
	{
		[HideInInspector]
		[Bind(BindByType = true)]
		public PhoenixGeneralButton Button;
		[LinkableUIAsset]
		public Image ProgressBar;
		[LinkableUIAsset]
		public Image ProgressBarFill;

		public void UpdateProgress(float progress)
		{
			if (!ProgressBar.gameObject.activeSelf)
			{
				ShowProgressBar();
			}
			// Image.fillAmount is clamped to 0–1, so 1.5 shows a full bar.
			ProgressBarFill.fillAmount = progress;
		}

		public void HideProgressBar()
		{
			ProgressBar.gameObject.SetActive(value: false);
		}

		public void ShowProgressBar()
		{
			ProgressBar.gameObject.SetActive(value: true);
		}
	}
}
