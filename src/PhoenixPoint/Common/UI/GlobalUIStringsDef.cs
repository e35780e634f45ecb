using Base.Defs;
using Base.UI;
using UnityEngine;

namespace PhoenixPoint.Common.UI
{
	/// <summary>
	/// Texts of the messages the game shows outside any one screen.
	/// </summary>
	[CreateAssetMenu(fileName = "GlobalUIStringsDef", menuName = "Defs/UI/GlobalUIStringsDef")]
	public class GlobalUIStringsDef : BaseDef
	{
		public LocalizedTextBind FailedLoadLevel;
		public LocalizedTextBind MustBeSignedToProfile;
		public LocalizedTextBind ReconnectController;
		public LocalizedTextBind ReturnedToTitleScreen;
		public LocalizedTextBind YouWillBeSignedOut;
	}
}
