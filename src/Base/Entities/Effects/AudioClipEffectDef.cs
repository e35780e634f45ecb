using UnityEngine;

namespace Base.Entities.Effects
{
	[CreateAssetMenu(fileName = "AudioClipEffectDef", menuName = "Defs/Effects/AudioClipEffect")]
	public class AudioClipEffectDef : EffectDef
	{
		/// <summary>
		/// Wwise event posted on apply; an invalid event is skipped.
		/// </summary>
		public AK.Wwise.Event AudioEvent;
	}
}
