/*
 * Test-level helper that, once its level starts playing, enables god mode and starts an endless
 * coroutine. Each frame the coroutine refills the action points, will points and selected-weapon
 * ammo of every TacticalActor the map returns. It registers with its containing level in Awake and
 * unregisters in OnDestroy.
 */
using System.Collections.Generic;
using Base;
using Base.Core;
using Base.Levels;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels;

[DefaultExecutionOrder(10000)]
public class InfiniteShootingGym : MonoBehaviour, ILevelStateListener
{
	private Level _level;

	private void Awake()
	{
		Game component = GameUtl.Game().GetComponent<Game>();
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
		// Only a change into Playing starts the coroutine, and each such change starts another
		// one.
		if (newState != Level.State.Playing)
		{
			return;
		}
		GameUtl.Game().GetComponent<Game>().Timing.Start(ApplyCheatsCrt());
	}

	private IEnumerator<NextUpdate> ApplyCheatsCrt()
	{
		// The controller is looked up once, and the loop uses it every frame after that.
		TacticalLevelController tacLevel = GameUtl.CurrentLevel()?.GetComponent<TacticalLevelController>();
		TacticalActor.ConsoleVar_GodMode = true;
		while (true)
		{
			IEnumerable<TacticalActor> actors = tacLevel.Map.GetActors<TacticalActor>();
			foreach (TacticalActor item in actors)
			{
				item.CharacterStats.ActionPoints.Value = item.CharacterStats.ActionPoints.Max;
				item.CharacterStats.WillPoints.Value = item.CharacterStats.WillPoints.Max;
				if (item.Equipments.SelectedWeapon != null)
				{
					AmmoManager ammo = item.Equipments.SelectedWeapon.CommonItemData.Ammo;
					if (ammo != null)
					{
						// Reloads only the gap to full: with 8 max charges and 3 left it reloads
						// 5, and a full weapon reloads 0.
						int amount = ammo.ParentItem.ItemDef.ChargesMax - ammo.CurrentCharges;
						item.Equipments.SelectedWeapon.CommonItemData.Ammo.ReloadCharges(amount);
					}
				}
			}
			// Resumes on the next frame, so the refill runs once per frame.
			yield return NextUpdate.NextFrame;
		}
	}
}
