/*
 * Holds the icon, title and subtitle references of a top bar, with no logic.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal
{
	public class TopBarController : MonoBehaviour
	{
		public Image Icon;

		public Text Title;

		public Text Subtitle;
	}
}
