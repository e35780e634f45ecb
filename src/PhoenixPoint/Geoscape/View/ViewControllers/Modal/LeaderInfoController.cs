/*
 * Holds the brief's text elements for the haven leader's name and diplomacy value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal
{
	public class LeaderInfoController : MonoBehaviour
	{
		public Text LeaderName;

		public Text Attitude;
	}
}
