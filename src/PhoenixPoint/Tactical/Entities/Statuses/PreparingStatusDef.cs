using Base;
using Base.Core;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	/// <summary>
	/// <see cref="PreparingStatus"/> definition.
	/// </summary>
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
	[Base.Defs.DefTarget(typeof(PreparingStatus))]
	[CreateAssetMenu(fileName = "PreparingStatusDef", menuName = "Defs/Statuses/PreparingStatus")]
	public class PreparingStatusDef : TacStatusDef
	{
		/// <summary>
		/// Required trait from attached Ability to be activated at the end of the preparation cycle.
		/// </summary>
		[Header("Preparing Status")]
		[Tooltip("Required trait from attached Ability to be activated at the end of the preparation cycle.")]
		public string ExecutionTrait;

		/// <summary>
		/// Called dfor in Unity editor to preventively validate data.
		/// </summary>
		public override void ValidateObject()
		{
			// Editor-time check only; a missing trait makes GetAbility find nothing, so the status
			// would always unapply at turn start.
			base.ValidateObject();

			if (ExecutionTrait.IsNullOrEmpty())
			{
				Debug.LogError($"{name} requires an ExecutionTrait.", this);
			}
		}
	}
}
