/*
 * Shows one specialization option. Its icon and title come from the specialization's proficiency
 * view element, its description from the specialization's own view element, and the definition is
 * kept for later reads.
 */
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.View.ViewControllers;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers
{
	public class SpecializationOptionElementController : MonoBehaviour
    {
		public ActorClassIconElement ClassIcon;

		public Text ClassTitleLabel;

		public Text ClassDescriptionLabel;

		public SpecializationDef SpecializationDef { get; set; }

		public void InitSpecialization(SpecializationDef spec)
		{
			var viewElementDef = spec.GetSpecProficiency().ViewElementDef;
			ClassIcon.SetClassIcons(new ViewElementDef[] { viewElementDef });
			// Terms are given to the I2 Localize components rather than written as text, so the
			// localization component supplies the shown string.
			ClassTitleLabel.GetComponent<I2.Loc.Localize>().Term = viewElementDef.DisplayName1.LocalizationKey;
			ClassDescriptionLabel.GetComponent<I2.Loc.Localize>().Term = spec.ViewElementDef.DisplayName2.LocalizationKey;
			SpecializationDef = spec;
		}
	}
}
