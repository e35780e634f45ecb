/*
 * Test-scene controller that lets one actor fire at objects tagged "Target" with the mouse. On
 * entering Playing it takes the first actor of the first faction and switches the camera manager
 * to a fixed camera, copying the field of view from CameraTransform's camera when there is one.
 * Each frame it pins the camera to CameraTransform. While the default shoot ability exists and is
 * idle, W cycles equipment and a left click fires at the clicked point.
 */
using System.Linq;
using Base;
using Base.Cameras;
using Base.Core;
using Base.Levels;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels;

public class ShootingTest : MonoBehaviour, ILevelStateListener
{
	public Transform CameraTransform;

	private CameraManager _cameraMgr;

	private TacticalActor _actor;

	private void Awake()
	{
		_cameraMgr = GameUtl.Game().GetComponent<CameraManager>();
	}

	public int LevelListenerPriority => 0;

	public void OnLevelStateChanged(Level level, Level.State prevState, Level.State state)
	{
		if (state != Level.State.Playing)
		{
			return;
		}
		TacticalMap map = GetComponent<TacticalMap>();
		TacticalLevelController levelController = GetComponent<TacticalLevelController>();
		// LINQ First throws when there is no faction or the first faction has no TacticalActor.
		_actor = map.GetTacActors<TacticalActor>(levelController.Factions.First()).First();
		_cameraMgr.Hint(CameraHint.SwitchCamera, "FixedCamera");
		Camera camera = CameraTransform?.GetComponent<Camera>();
		if (camera != null)
		{
			_cameraMgr.Hint(CameraHint.FieldOfView, camera.fieldOfView);
		}
	}

	private ShootAbility GetDefaultShootAbility()
	{
		return _actor?.GetDefaultShootAbility(_actor.Equipments.SelectedWeapon);
	}

	private bool CanShoot()
	{
		// Comparing with false makes a missing actor or ability count as unable, and it also
		// blocks input while a shot is running.
		return GetDefaultShootAbility()?.IsExecuting == false;
	}

	private void Update()
	{
		_cameraMgr.Hint(CameraHint.Transform, CameraTransform);
		if (!CanShoot())
		{
			return;
		}
		if (Input.GetKeyDown(KeyCode.W))
		{
			int weaponIndex = _actor.Equipments.Equipments.IndexOf(_actor.Equipments.SelectedWeapon);
			// Wraps around: with 3 equipments, index 2 goes to 0, and a weapon missing from the
			// list gives IndexOf -1, which selects index 0.
			weaponIndex = (weaponIndex + 1) % _actor.Equipments.Equipments.Count;
			_actor.Equipments.SetSelectedEquipment(_actor.Equipments.Equipments[weaponIndex]);
		}
		if (Input.GetMouseButtonDown(0) && Physics.Raycast(_cameraMgr.Camera.ScreenPointToRay(Input.mousePosition), out var hitInfo) && hitInfo.transform.gameObject.tag == "Target")
		{
			Entities.Weapons.Weapon selectedWeapon = _actor.Equipments.SelectedWeapon;
			if (selectedWeapon != null)
			{
				// Charges and action points are refilled before each shot so the test never runs
				// dry.
				selectedWeapon.CommonItemData.SetChargesToMax();
			}
			_actor.CharacterStats.ActionPoints.SetToMax();
			TacticalAbilityTarget target = new TacticalAbilityTarget(hitInfo.point);
			GetDefaultShootAbility()?.Activate(target);
		}
	}
}
