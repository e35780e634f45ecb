/*
 * Serializable event data holding a Wwise event, a parameter setter def, an RTPC and a bank.
 */
using System;
using Base.Eventus;
using PhoenixPoint.Common.Entities;

namespace Base.Audio
{
	[Serializable]
	public class AudioEventData : BaseEventData
	{
		public AK.Wwise.Event Event;
		public SoundEventHandlerDef AudioParamSetter;
		public AK.Wwise.RTPC RandomParameter;
		public AK.Wwise.Bank RequiredBank;
	}
}
