/*
 * Each diplomacy section is initialized for the given context, and the no-contact background is
 * shown only when no section ends up active.
 */
using System.Collections.Generic;
using Base.UI;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
	public class UIModuleDiplomacy : UIModuleBehavior
	{
		public void Init(GeoscapeViewContext context)
		{
			bool anySectionActive = false;
			foreach (UIModuleDiplomacySection section in this.Sections)
			{
				section.Init(context);
				// Activity is read after Init because Init may deactivate the section;
				// activeInHierarchy is also false while any parent is inactive.
				if (section.gameObject.activeInHierarchy)
				{
					anySectionActive = true;
				}
			}
			this.NoContactBackgroundObject.SetActive(!anySectionActive);
		}

		public List<UIModuleDiplomacySection> Sections;

		[LinkableUIAsset]
		public GameObject NoContactBackgroundObject;
	}
}
