using System.Collections.Generic;
using Base.Audio;
using Base.Defs;
using Base.Eventus;
using UnityEngine;

namespace PhoenixPoint.Common.UI
{
	/// <summary>
	/// Event of the user interface; its only handler is the sound it plays.
	/// </summary>
	[CreateAssetMenu(fileName = "UIEventDef", menuName = "Defs/Events/UIEventDef")]
	[DontCreateDefaultDefInstance]
	public class UIEventDef : BaseEventDef
	{
		public AudioEventData AudioData;

		private List<BaseEventData> _eventDataHandlersCache;
		public override List<BaseEventData> EventDataHandlers
		{
			get
			{
				if (_eventDataHandlersCache == null)
				{
					_eventDataHandlersCache = new List<BaseEventData> { AudioData };
					AudioData.EventDef = this;
				}

				return _eventDataHandlersCache;
			}
		}
	}
}
