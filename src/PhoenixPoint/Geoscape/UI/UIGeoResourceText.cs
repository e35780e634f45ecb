/*
 * Shows one resource type's amount in a child Text, using the text set in the editor as a format
 * template whose {0} receives the rounded value.
 */
using PhoenixPoint.Common.Core;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.UI
{
	public class UIGeoResourceText : MonoBehaviour
	{
		public ResourceType Type;

		private string _templateText;

		private Text _text;

		private void Start()
		{
			_text = GetComponentInChildren<Text>();
			_templateText = _text.text;
		}

		private void OnResourcesChanged(Wallet wallet, ResourcePack diff, OperationReason reason)
		{
			// Refreshes at most once per change, as soon as any entry in the diff matches this
			// type.
			foreach (ResourceUnit item in diff)
			{
				if (item.Type == Type)
				{
					RefreshText(wallet[Type]);
					break;
				}
			}
		}

		private void RefreshText(ResourceUnit resource)
		{
			_text.text = string.Format(_templateText, resource.RoundedValue);
		}
	}
}
