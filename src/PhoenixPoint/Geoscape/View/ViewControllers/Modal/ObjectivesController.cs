/*
 * Holds the text element where the brief writes the mission description.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal
{
	public class ObjectivesController : MonoBehaviour
	{
		public Text Objectives;
	}
}
