using System.Linq;
using Base.Defs;
using PhoenixPoint.Common.Entities;
using UnityEngine;

namespace PhoenixPoint.Common.UI
{
	/// <summary>
	/// Player-facing messages looked up by key, such as the reasons an ability cannot be used.
	/// </summary>
	[CreateAssetMenu(fileName = "MessagesByKeyDef", menuName = "Defs/UI/MessagesByKeyDef")]
	public class MessagesByKeyDef : BaseDef
	{
		public KeyMessagePair[] Messages;

		/// <summary>
		/// The localized message when it has a key, else the plain message; the state's own key
		/// when no pair matches.
		/// </summary>
		public string GetMessageByKey(AbilityDisabledState state)
		{
			var pairs = Messages ?? new KeyMessagePair[0];
			foreach (var pair in pairs.Where(p => p.Key == state.Key))
			{
				if (!string.IsNullOrEmpty(pair.LocMessage?.LocalizationKey))
				{
					return pair.LocMessage.Localize();
				}

				return pair.Message;
			}

			return state.Key;
		}
	}
}
