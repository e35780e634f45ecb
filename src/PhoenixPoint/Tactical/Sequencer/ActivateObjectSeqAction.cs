using System.Collections.Generic;
using Base.Core;
using UnityEngine;

namespace PhoenixPoint.Tactical.Sequencer
{
	/// <summary>
	/// Activates given <see cref="GameObject"/>
	/// in the scene.
	/// </summary>
	public class ActivateObjectSeqAction : MonoBehaviour, ISequenceAction
	{
		/// <summary>
		/// Should the object be activated or
		/// deactivated?
		/// </summary>
		public bool Activate = true;

		/// <summary>
		/// Object to change its activation state.
		/// </summary>
		public GameObject Target;

		public IEnumerator<NextUpdate> Execute(SequenceContext context)
		{
			// A missing Target throws here, which also stops the remaining sequence actions on
			// this object.
			Target.SetActive(Activate);
			// The action finishes in the same update it runs, so the player moves straight on.
			yield break;
		}
	}
}
