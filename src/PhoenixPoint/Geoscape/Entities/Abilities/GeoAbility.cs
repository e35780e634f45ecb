/*
 * Supplies the shared targeting, enable-state and action-playback plumbing for geoscape abilities.
 * Callers ask CanBeActivated or IsEnabled, which combine HasValidTargets with GetDisabledState.
 * Subclasses refine that through GetDisabledStateInternal, and usually fall back on
 * GetDisabledStateDefaults for the no-target check. The GetTargets overloads fill in the origin
 * target data, the owning actor and its position, then reach the virtual GetTargets, which
 * subclasses override. GetDefaultTarget turns an activation parameter into a target, and
 * PlayAction runs a coroutine on the actor's action component while keeping its handle for
 * IsExecuting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Abilities;
using Base.Utils;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Abilities;

/// <summary>
/// Root class for all geoscape abilities.
/// </summary>
public abstract class GeoAbility : Ability, IInterpolatableObject
{
	/// <summary>
	/// Handle of the action most recently started by PlayAction; IsExecuting reads its state.
	/// </summary>
	protected PlayingAction _playingAction;

	public GeoAbilityDef GeoscapeAbilityDef => this.Def<GeoAbilityDef>();

	public int DisplayPriority
	{
		get
		{
			GeoAbilityDef geoscapeAbilityDef = GeoscapeAbilityDef;
			// Without a ViewElementDef the priority is -1, which makes ShouldDisplay false.
			return geoscapeAbilityDef.ViewElementDef?.DisplayPriority ?? (-1);
		}
	}

	public virtual bool ShouldDisplay => DisplayPriority >= 0;

	public GeoTargetData OriginTargetData => GeoscapeAbilityDef.TargetingDataDef.Origin;

	public GeoTargetData TargetsTargetData => GeoscapeAbilityDef.TargetingDataDef.Target;

	public new GeoActor GeoActor => (GeoActor)base.Actor;

	public ActionComponent ActionComponent => GeoActor.ActionComponent;

	public override bool IsExecuting => _playingAction?.State == PlayState.Playing;

	public bool CanBeActivated
	{
		get
		{
			// HasValidTargets is tested first; the disabled-state path can evaluate it again
			// through GetDisabledStateDefaults.
			if (HasValidTargets)
			{
				return GetDisabledState() == AbilityDisabledState.NotDisabled;
			}
			return false;
		}
	}

	public void PlayAction(Func<PlayingAction, IEnumerator<NextUpdate>> action, object parameter)
	{
		if (_playingAction != null)
		{
			// A running action is only logged as an error; the new action still starts and
			// replaces the stored handle.
			Debug.LogError($"Ability {GetType().Name} activated by {base.Actor} is trying to play action while another one is running: {_playingAction.Coroutine.Target.GetType().Name}.{_playingAction.Coroutine.Method.Name}()");
		}
		_playingAction = ActionComponent.PlayAction(ActionChannel.ActorActions, true, parameter, action);
	}

	public override void Activate(object parameter = null)
	{
		base.Activate(parameter);
	}

	public override bool IsEnabled(IAbilityDisabledStatesFilter filter = null)
	{
		return GetDisabledState(filter) == AbilityDisabledState.NotDisabled;
	}

	public AbilityDisabledState GetDisabledState(IAbilityDisabledStatesFilter filter = null)
	{
		// With no filter given, the default filter is used, so callers may pass null.
		if (filter == null)
		{
			filter = IgnoredAbilityDisabledStatesFilter.CreateDefaultFilter();
		}
		// The cast means any filter that is not an IgnoredAbilityDisabledStatesFilter throws
		// InvalidCastException.
		return GetDisabledStateInternal((IgnoredAbilityDisabledStatesFilter)filter);
	}

	protected virtual AbilityDisabledState GetDisabledStateInternal(IgnoredAbilityDisabledStatesFilter filter)
	{
		return GetDisabledStateDefaults(filter);
	}

	protected AbilityDisabledState GetDisabledStateDefaults(IgnoredAbilityDisabledStatesFilter filter)
	{
		// NoValidTarget is returned only when the filter does not ignore that state; otherwise the
		// ability counts as not disabled.
		if (!filter.IsStateIgnored(AbilityDisabledState.NoValidTarget) && !HasValidTargets)
		{
			return AbilityDisabledState.NoValidTarget;
		}
		return AbilityDisabledState.NotDisabled;
	}

	public IEnumerable<GeoAbilityTarget> GetDefaultTargets()
	{
		return GetDefaultTargets(OriginTargetData);
	}

	public IEnumerable<GeoAbilityTarget> GetDefaultTargets(GeoTargetData targetData)
	{
		return GetDefaultTargets(targetData, GeoActor, GeoActor.Pos);
	}

	public IEnumerable<GeoAbilityTarget> GetDefaultTargets(GeoTargetData targetData, GeoActor sourceActor, Vector3 sourcePosition)
	{
		// The target data's TargetResult picks the branch; for ActorAndPosition the actor targets
		// come first, followed by the position targets.
		if (targetData.TargetResult == TargetResult.Actor)
		{
			return GetTargetActors(targetData, sourceActor, sourcePosition);
		}
		if (targetData.TargetResult == TargetResult.Position)
		{
			return GetTargetPositions(targetData, sourceActor, sourcePosition);
		}
		if (targetData.TargetResult == TargetResult.ActorAndPosition)
		{
			List<GeoAbilityTarget> combinedTargets = new List<GeoAbilityTarget>();
			combinedTargets.AddRange(GetTargetActors(targetData, sourceActor, sourcePosition));
			combinedTargets.AddRange(GetTargetPositions(targetData, sourceActor, sourcePosition));
			return combinedTargets;
		}
		throw new ArgumentException("Unsupported TargetResult");
	}

	public IEnumerable<GeoAbilityTarget> GetTargets()
	{
		// Uses the def's Origin target data and the owning actor's current position.
		return GetTargets(OriginTargetData, GeoActor, GeoActor.Pos);
	}

	public IEnumerable<GeoAbilityTarget> GetTargets(GeoTargetData targetData)
	{
		return GetTargets(targetData, GeoActor, GeoActor.Pos);
	}

	public IEnumerable<GeoAbilityTarget> GetTargetsAt(Vector3 sourcePosition)
	{
		// Same as GetTargets(), but evaluated from the given position instead of the actor's own.
		return GetTargets(OriginTargetData, GeoActor, sourcePosition);
	}

	/// <summary>
	/// This is the main function used to determine targetable actors and positions
	/// </summary>
	public virtual IEnumerable<GeoAbilityTarget> GetTargets(GeoTargetData targetData, GeoActor sourceActor, Vector3 sourcePosition)
	{
		return GetDefaultTargets(targetData, sourceActor, sourcePosition);
	}

	public IEnumerable<GeoAbilityTarget> GetTargetActors(GeoTargetData targetData)
	{
		return GetTargetActors(targetData, GeoActor, GeoActor.Pos);
	}

	public IEnumerable<GeoAbilityTarget> GetTargetActors(GeoTargetData targetData, GeoActor sourceActor, Vector3 sourcePosition)
	{
		throw new NotImplementedException("Implement me!");
	}

	public IEnumerable<GeoAbilityTarget> GetTargetPositions(GeoTargetData targetData)
	{
		return GetTargetPositions(targetData, GeoActor, GeoActor.Pos);
	}

	public IEnumerable<GeoAbilityTarget> GetTargetPositions(GeoTargetData targetData, GeoActor sourceActor, Vector3 sourcePosition)
	{
		throw new NotImplementedException("Implement me!");
	}

	public bool CanCreateAddon(GeoSiteAddonDef siteAddon)
	{
		return CanCreateAddon(GeoActor, siteAddon);
	}

	public bool CanCreateAddon(GeoActor actor, GeoSiteAddonDef siteAddon)
	{
		return CanCreateAddon(actor, siteAddon, GeoscapeAbilityDef.Cost);
	}

	/// <summary>
	/// Only vehicles can create addons; the decision is delegated to the vehicle owner's
	/// CanCreateAddon with the given cost, and every other actor gets false.
	/// </summary>
	public bool CanCreateAddon(GeoActor actor, GeoSiteAddonDef siteAddon, ResourcePack cost)
	{
		if (actor is GeoVehicle)
		{
			GeoVehicle geoVehicle = (GeoVehicle)actor;
			return geoVehicle.Owner.CanCreateAddon(geoVehicle, siteAddon, cost);
		}
		return false;
	}

	public virtual ResourcePack GetResourceCost()
	{
		return GeoscapeAbilityDef.Cost;
	}

	public GeoAbilityTarget GetDefaultTarget(object parameter = null)
	{
		GeoAbilityTarget geoAbilityTarget = null;
		// A GeoAbilityTarget parameter is returned unchanged; any other non-null parameter yields
		// null.
		if (parameter != null)
		{
			if (parameter is GeoAbilityTarget)
			{
				return (GeoAbilityTarget)parameter;
			}
		}
		else
		{
			// With no parameter, the first target from GetTargets is used, passing null target
			// data and a zero position; the result is null when there are no targets.
			geoAbilityTarget = GetTargets(null, GeoActor, Vector3.zero).FirstOrDefault();
		}
		return geoAbilityTarget;
	}

	protected TActor SpawnActor<TActor>(GeoAbilityTarget target, ComponentSetDef actorDef) where TActor : GeoActor
	{
		// The actor is spawned from the def, parented under the map root, and given the target
		// actor's pivot rotation, so target.Actor must not be null.
		TActor spawnedActor = ActorSpawner.SpawnActor<TActor>(actorDef, null, false);
		GameUtl.CurrentLevel().GetComponent<GeoLevelController>().Map.SetActorRootParent(spawnedActor);
		spawnedActor.PivotTransform.localRotation = target.Actor.PivotTransform.localRotation;
		return spawnedActor;
	}

	public virtual void OnSelect()
	{
	}

	public virtual void OnDeselect()
	{
	}

	public virtual object GetValue(string key)
	{
		// Falls back to the default value lookup for the key; subclasses can override this to
		// expose their own values.
		return this.GetDefaultValue(key);
	}
}
