using System.Collections.Generic;
using Base.Core;
using UnityEngine;

namespace PhoenixPoint.Tactical.Sequencer
{
	/// <summary>
	/// Suspends further execution of sequence actions
	/// by a specified time in seconds.
	/// </summary>
	public class DelaySeqAction : MonoBehaviour, ISequenceAction
	{
		/// <summary>
		/// Delay time in seconds
		/// </summary>
		[Tooltip("Delay time in seconds")]
		public float DelayTime = 1f;

		public IEnumerator<NextUpdate> Execute(SequenceContext context)
		{
			// The delay is in seconds; zero or negative values still yield once.
			yield return NextUpdate.Seconds(DelayTime);
		}
	}
}
