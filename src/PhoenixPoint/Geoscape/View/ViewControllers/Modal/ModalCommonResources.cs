/*
 * Inspector-filled lookup tables shared by the modal views for threat, lighting, alert, faction
 * and alien base resources.
 */
using System.Linq;
using Base.UI;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal
{
	public class ModalCommonResources : MonoBehaviour
	{
		public ThreatLevelMapping[] ThreatLevels;

		public LightingConditionsMapping[] LightingConditions;

		public AlertLevelMapping[] AlertLevels;

		public FactionInfoMapping[] FactionResources;

		public AlienBaseTypeInfoBinding[] AlienBaseResources;

		/// <summary>
		/// Matches on the faction's PPFactionDef. First throws InvalidOperationException when
		/// nothing matches, so every faction passed in needs an entry.
		/// </summary>
		public FactionInfoMapping GetFactionInfo(GeoFaction faction)
		{
			return FactionResources.First((FactionInfoMapping f) => f.FactionDef == faction.Def.PPFactionDef);
		}
	}
}
