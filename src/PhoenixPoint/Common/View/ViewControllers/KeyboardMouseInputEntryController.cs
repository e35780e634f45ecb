/*
 * Shows one row of the key-binding list, with SetEntry writing the localized action name and
 * assigned-keys text into its labels.
 */
using Base.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewControllers
{
	public class KeyboardMouseInputEntryController : MonoBehaviour
	{
		public Text Action;
		public Text AssignedKeys;
		public void SetEntry(LocalizedTextBind actionName, LocalizedTextBind assignedKeys)
		{
			Action.text = actionName.Localize(null);
			AssignedKeys.text = assignedKeys.Localize(null);
		}
	}
}
