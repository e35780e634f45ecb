// Stand-in of the Wwise sound engine's callback manager: only the bank-load callback type.
using System;

public static class AkCallbackManager
{
	public delegate void BankCallback(uint in_bankID, IntPtr in_InMemoryBankPtr, AKRESULT in_eLoadResult, uint in_memPoolId, object in_Cookie);
}
