/*
 * Tuning data for MindControlStatus: the faction to switch to, whether the controlled actor starts
 * acting at once, and how the actor resumes when control ends after the controller's death.
 */
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
	[CreateAssetMenu(fileName = "MindControlStatusDef", menuName = "Defs/Statuses/MindControlStatusDef")]
	public class MindControlStatusDef : TacStatusDef
	{
		[Header("Mind Control Status Gameplay")]
		[Tooltip("When empty the faction will be taken from the source that applied the status")]
		public PPFactionDef ControlFactionDef;

		/// <summary>
		/// When true, AfterApply restarts the actor's abilities and fills its action points.
		/// </summary>
		[Header("On Apply:")]
		public bool StartActorTurnOnApply;

		/// <summary>
		/// When true, the freed actor gets a full StartTurn; otherwise only its abilities are
		/// restarted.
		/// </summary>
		[Header("On Unapply:")]
		public bool RestartActorTurn;

		/// <summary>
		/// A fraction of max action points given to the freed actor.
		/// </summary>
		public float APAfterUnapply;

		/// <summary>
		/// Used instead of APAfterUnapply when the controller's last damage source was a
		/// RemoveFacehuggerAbility.
		/// </summary>
		public float APAfterTechnicianRemoveFacehuggerAbility = 0.5f;
	}
}
