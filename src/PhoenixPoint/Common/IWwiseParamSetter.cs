/*
 * Handles an audio event for an emitter object with its context.
 */
using Base.Eventus;
using UnityEngine;

namespace PhoenixPoint.Common
{
	public interface IWwiseParamSetter
	{
		void HandleAudioEvent(GameObject emitter, BaseEventContext context);
	}
}
