/*
 * One relation bar in a diplomacy section is described here: the faction it compares against, a
 * transform scaled along x to show the relation, and its text, icon and tooltip.
 * UIModuleDiplomacySection fills all of these.
 */
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
	public class UIModuleDiplomacySlider : MonoBehaviour
	{
		public GeoFactionDef ViewedFaction;

		public Transform ModifiedObject;

		public Text RelationsText;

		public Image FactionIcon;

		public UITooltipText RelationsTooltip;
	}
}
