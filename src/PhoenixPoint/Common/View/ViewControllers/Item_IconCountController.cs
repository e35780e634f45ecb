/*
 * Holds linked references to an item icon, actor class icon, amount label and tooltip, with no
 * behaviour of its own.
 */
using Base.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewControllers
{
	public class Item_IconCountController : MonoBehaviour
	{
		[LinkableUIAsset]
		public Image Icon;
		[LinkableUIAsset]
		public ActorClassIconElement ActorIcon;
		[LinkableUIAsset]
		public Text AmountLabel;
		[LinkableUIAsset]
		public UITooltipText Tooltip;
	}
}
