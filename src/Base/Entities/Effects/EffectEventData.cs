/*
 * Event payload that carries a list of effect defs.
 */
using System;
using Base.Eventus;

namespace Base.Entities.Effects
{
	[Serializable]
	public class EffectEventData : BaseEventData
	{
		public EffectDef[] EffectDefs;
	}
}
