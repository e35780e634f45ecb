/*
 * Serializable key with a plain message and a localized text binding.
 */
using Base.UI;
using System;

namespace PhoenixPoint.Common.UI
{
	[Serializable]
	public struct KeyMessagePair
	{
		public string Key;
		public string Message;
		public LocalizedTextBind LocMessage;
	}
}
