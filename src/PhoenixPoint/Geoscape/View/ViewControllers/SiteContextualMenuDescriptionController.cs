/*
 * Fills a description panel. The text gets a warning color when the ability is disabled, the
 * resources row is shown or hidden, and the three resource amounts are written.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers
{
	public class SiteContextualMenuDescriptionController : MonoBehaviour
    {
		public Text DescriptionText;

		public GameObject ResourcesContainer;

		public Text TechResourcesText;

		public Text MaterialResourcesText;
        
		public Text SuppliesResourcesText;

		public void SetDescription(string abilityDescription, bool showResources, bool isEnabled)
		{
			DescriptionText.text = abilityDescription;
			DescriptionText.GetComponent<Base.UI.UIColorController>().WarningActive = !isEnabled;
			// UpdateColor is called after WarningActive is set so the new warning state is
			// applied.
			DescriptionText.GetComponent<Base.UI.UIColorController>().UpdateColor();
			ResourcesContainer.gameObject.SetActive(showResources);
		}

		/// <summary>
		/// Only writes the numbers; whether the row is visible is decided by showResources in
		/// SetDescription.
		/// </summary>
		public void SetResources(int tech, int materials, int supplies)
		{
			TechResourcesText.text = tech.ToString();
			MaterialResourcesText.text = materials.ToString();
			SuppliesResourcesText.text = supplies.ToString();
		}
	}
}
