/*
 * Static mail helper with a private account record; IsEmpty is true when either the address or the
 * password is null or empty.
 */
using UnityEngine;

namespace UnityTools.Utils
{
    public static class MailNotification
	{
		private class AccountInfo
		{
			public string Mail = string.Empty;
			public string AppPasword = string.Empty;
			public bool IsEmpty => string.IsNullOrEmpty(Mail) || string.IsNullOrEmpty(AppPasword);
		}

		public static void SendGMailMessage(string label, string message)
		{
		}
	}
}
