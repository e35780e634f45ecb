/*
 * Set of ability-disabled states that callers may treat as not blocking, queried through
 * IsStateIgnored. Static instances cover common cases. The copy constructor builds a wider set
 * from an existing filter plus extra states, leaving the source unchanged.
 */
using System.Collections.Generic;
using Base.Entities.Abilities;

namespace PhoenixPoint.Common.Entities;

public class IgnoredAbilityDisabledStatesFilter : IAbilityDisabledStatesFilter
{
	public static readonly IgnoredAbilityDisabledStatesFilter IgnoreNoValidTargetsFilter = new IgnoredAbilityDisabledStatesFilter(AbilityDisabledState.NoValidTarget);

	public static readonly IgnoredAbilityDisabledStatesFilter IgnoreEquipmentNotSelected = new IgnoredAbilityDisabledStatesFilter(AbilityDisabledState.EquipmentNotSelected);

	public static readonly IgnoredAbilityDisabledStatesFilter IgnoreNoValidTargetsAndEquipmentNotSelected = new IgnoredAbilityDisabledStatesFilter(AbilityDisabledState.NoValidTarget, AbilityDisabledState.EquipmentNotSelected);

	public static readonly IgnoredAbilityDisabledStatesFilter IgnoreOffMapFilter = new IgnoredAbilityDisabledStatesFilter(AbilityDisabledState.OffMap);

	private HashSet<AbilityDisabledState> _ignoredStates;

	/// <summary>
	/// Reached through CreateDefaultFilter; the resulting filter ignores no state.
	/// </summary>
	private IgnoredAbilityDisabledStatesFilter()
	{
		_ignoredStates = new HashSet<AbilityDisabledState>();
	}

	public IgnoredAbilityDisabledStatesFilter(params AbilityDisabledState[] states)
	{
		_ignoredStates = new HashSet<AbilityDisabledState>();
		AddStates(states);
	}

	public IgnoredAbilityDisabledStatesFilter(IgnoredAbilityDisabledStatesFilter other, params AbilityDisabledState[] additinalStates)
	{
		_ignoredStates = new HashSet<AbilityDisabledState>();
		AddStates(other._ignoredStates);
		AddStates(additinalStates);
	}

	private void AddState(AbilityDisabledState state)
	{
		// The Contains check only guards the add; a HashSet ignores duplicates either way.
		if (!_ignoredStates.Contains(state))
		{
			_ignoredStates.Add(state);
		}
	}

	private void AddStates(IEnumerable<AbilityDisabledState> states)
	{
		foreach (AbilityDisabledState state in states)
		{
			AddState(state);
		}
	}

	public bool IsStateIgnored(AbilityDisabledState state)
	{
		return _ignoredStates.Contains(state);
	}

	public static IgnoredAbilityDisabledStatesFilter CreateDefaultFilter()
	{
		return new IgnoredAbilityDisabledStatesFilter();
	}
}
