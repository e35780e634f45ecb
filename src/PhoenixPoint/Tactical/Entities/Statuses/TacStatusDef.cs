/*
 * Definition data shared by tactical statuses: application conditions, single-instance and
 * duration settings, disabling, health bar display, visuals, a particle prefab, and events raised
 * on apply and unapply. Validation reports a particle prefab that lacks a particle spawn settings
 * component.
 */
using Base.Entities.Effects.ApplicationConditions;
using Base.Entities.Statuses;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Tactical.Eventus;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses;

[CreateAssetMenu(fileName = "TacStatusDef", menuName = "Defs/Statuses/TacStatus")]
[SerializeType(InheritCustomCreateFrom = typeof(StatusDef))]
public class TacStatusDef : StatusDef
{
	public enum HealthBarVisibility
	{
		Hidden,
		VisibleWhenSelected,
		/// <summary>
		/// AlwaysVisible is set explicitly to 5, so the values 2 to 4 match no named member.
		/// </summary>
		AlwaysVisible = 5
	}

	public EffectConditionDef[] ApplicationConditions;

	[Tooltip("If enabled only one instance of the status will be applied and new ones will be ignored.")]
	public bool SingleInstance;

	public int DurationTurns = -1;

	public bool ExpireOnEndOfTurn = true;

	public bool DisablesActor;

	[Header("UI")]
	public bool ShowNotification;

	public HealthBarVisibility VisibleOnHealthbar;

	public int HealthbarPriority;

	public bool StackMultipleStatusesAsSingleIcon;

	public ViewElementDef Visuals;

	[Header("Particle Effects - Must contain Particle Spawn Settings component to be instantiated properly")]
	public GameObject ParticleEffectPrefab;

	[Header("Eventus Events")]
	public TacticalEventDef EventOnApply;

	public TacticalEventDef EventOnUnapply;

	public override void ValidateObject()
	{
		base.ValidateObject();
		// A missing component is only logged, and the definition is kept with that prefab.
		if (ParticleEffectPrefab != null && ParticleEffectPrefab.GetComponent<ParticleSpawnSettings>() == null)
		{
			Base.Utils.Dbg.Diag.LogError(name + " status: ParticleEffectPrefab - Must contain Particle Spawn Settings component to be instantiated properly!", this);
		}
	}
}
