using System.Collections.Generic;
using Base.UI;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
	public class UIModuleDiplomacy : UIModuleBehavior
	{
		/// <summary>
		/// The no-contact background appears only when no section stayed active after its own Init,
		/// meaning no faction has been discovered.
		/// </summary>
		public void Init(GeoscapeViewContext context)
		{
			bool flag = false;
			foreach (UIModuleDiplomacySection uimoduleDiplomacySection in this.Sections)
			{
				uimoduleDiplomacySection.Init(context);
				if (uimoduleDiplomacySection.gameObject.activeInHierarchy)
				{
					flag = true;
				}
			}
			this.NoContactBackgroundObject.SetActive(!flag);
		}

		public List<UIModuleDiplomacySection> Sections;

		[LinkableUIAsset]
		public GameObject NoContactBackgroundObject;
	}
}
