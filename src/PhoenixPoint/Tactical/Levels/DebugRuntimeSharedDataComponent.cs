/*
 * Scene component holding faction init data and faction relations set in the inspector. While it
 * exists it is registered as a state listener of its containing level, but its state handler does
 * nothing.
 */
using Base;
using Base.Core;
using Base.Levels;
using Base.Serialization;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels;

[DefaultExecutionOrder(10000)]
public class DebugRuntimeSharedDataComponent : MonoBehaviour, ILevelStateListener
{
	[Header("Faction Init Data")]
	public TacticalFactionInitialData[] DebugFactionInitData;

	[Header("Faction Relations")]
	public MutualFactionRelations[] DebugFactionRelations;

	private Level _level;

	private void Awake()
	{
		Game component = GameUtl.Game().GetComponent<Game>();
		// With no levels, registration is skipped and _level stays null, so OnDestroy has nothing
		// to remove.
		if (!component.HasAnyLevels)
		{
			return;
		}
		_level = component.GetContainingLevel(base.gameObject);
		if (_level != null)
		{
			_level.AddLevelStateListener(this);
		}
	}

	private void OnDestroy()
	{
		if (_level != null)
		{
			_level.RemoveLevelStateListener(this);
		}
	}

	public int LevelListenerPriority => -9000;

	public void OnLevelStateChanged(Level level, Level.State prevState, Level.State newState)
	{
	}
}
