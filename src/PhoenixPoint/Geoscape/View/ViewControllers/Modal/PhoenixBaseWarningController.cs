/*
 * Formats the localized warning key with the base name as {0} and the enemy faction name as {1};
 * the argument order differs from the parameter order.
 */
using Base.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal
{
	public class PhoenixBaseWarningController : MonoBehaviour
	{
		public Text Warning;

		public void SetWarning(LocalizedTextBind key, LocalizedTextBind attacker, LocalizedTextBind baseName)
		{
			Warning.text = string.Format(key.Localize(), baseName.Localize(), attacker.Localize());
		}
	}
}
