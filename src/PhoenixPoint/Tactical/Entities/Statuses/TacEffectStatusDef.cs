using Base.Entities.Effects;
using Base.Entities.Statuses;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Effects;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	/// <summary>
	/// <see cref="T:PhoenixPoint.Tactical.Entities.Statuses.TacEffectStatus" /> definition.
	/// </summary>
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
	[CreateAssetMenu(fileName = "TacEffectStatusDef", menuName = "Defs/Statuses/TacEffectStatus")]
	public class TacEffectStatusDef : TacStatusDef
	{
		/// <summary>
		/// The definition of the <see cref="T:Base.Entities.Effects.Effect" /> that the status will execute periodically during its lifetime.
		/// </summary>
		[Header("Gameplay")]
		public EffectDef EffectDef;

		/// <summary>
		/// True if the effect should be applied when the Status is applied on a <see cref="T:PhoenixPoint.Tactical.Entities.TacticalActor" />.
		/// </summary>
		public bool ApplyOnStatusApplication;

		/// <summary>
		/// True if the <see cref="T:Base.Entities.Effects.Effect" />'s value should be displayed.
		/// </summary>
		public bool DisplayValue;

		/// <summary>
		/// Returns <see cref="T:PhoenixPoint.Tactical.Entities.Effects.DamageEffectDef" /> if the <see cref="P:PhoenixPoint.Tactical.Entities.Statuses.TacEffectStatusDef.EffectDef" />
		/// is of type <see cref="T:PhoenixPoint.Tactical.Entities.Effects.DamageEffectDef" />.
		/// </summary>
		public virtual DamageEffectDef GetDamageEffectDef()
		{
			// Null when the effect is not a damage effect.
			return EffectDef as DamageEffectDef;
		}

		/// <summary>
		/// If true the status source is used as the effect source.
		/// </summary>
		[Tooltip("If disabled the status source will be used as the effect source")]
		public bool StatusAsEffectSource = true;

		/// <summary>
		/// True if the <see cref="T:PhoenixPoint.Tactical.Entities.Statuses.TacEffectStatus" /> should be applied when a <see cref="T:Base.Entities.Statuses.Status" />
		/// called <see cref="M:PhoenixPoint.Tactical.Entities.Statuses.TacStatus.StartTurn" />. Otherwise it will be applied when it receives <see cref="M:PhoenixPoint.Tactical.Entities.Statuses.TacStatus.EndTurn" />.
		/// </summary>
		public bool ApplyOnTurnStart = true;
	}
}
