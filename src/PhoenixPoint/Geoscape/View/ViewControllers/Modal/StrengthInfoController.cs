/*
 * Holds the icon and strength text references for a defender and an attacker, with no logic.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal
{
	public class StrengthInfoController : MonoBehaviour
	{
		public Image DefenderIcon;

		public Text DefenderStrength;

		public Image AttackerIcon;

		public Text AttackerStrength;
	}
}
