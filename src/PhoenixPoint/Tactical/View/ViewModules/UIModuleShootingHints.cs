/*
 * Toggles the keyboard, gamepad and tab-enemies shooting hints, and supplies one aiming cone scene
 * element for shoot abilities. Awake starts with all three hints hidden. ShowBasicHints switches
 * the gamepad and keyboard hints together, and ShowFPSHints switches only the tab-enemies hint.
 * GetConeElement creates the cone once, through the repository of the first ability passed in,
 * then reuses it and rebinds it to whichever ability asks.
 */
using UnityEngine;
using Base.Defs;
using Base.UI;
using Base.Utils.Maths;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Tactical.UI.Abilities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities;

namespace PhoenixPoint.Tactical.View.ViewModules
{
	public class UIModuleShootingHints : UIModuleBehavior
	{
		[Header("Linkable objects")]
		[LinkableUIAsset]
		public GameObject KeyboardScrollHint;

		[LinkableUIAsset]
		public GameObject GamepadHint;

		public ConeAbilitySceneViewElementDef AimingConeShootAbilitySceneViewElementDef;

		[LinkableUIAsset]
		public GameObject TabEnemiesHint;

		private void Awake()
		{
			this.GamepadHint.gameObject.SetActive(false);
			this.KeyboardScrollHint.gameObject.SetActive(false);
			this.TabEnemiesHint.gameObject.SetActive(false);
		}

		public void ShowBasicHints(bool isShown)
		{
			this.GamepadHint.gameObject.SetActive(isShown);
			this.KeyboardScrollHint.gameObject.SetActive(isShown);
		}

		public void ShowFPSHints(bool isShown)
		{
			this.TabEnemiesHint.gameObject.SetActive(isShown);
		}

		public ConeAbilitySceneViewElement GetConeElement(ShootAbility shootAbility)
		{
			// Without a def no cone is ever created, and callers get null.
			if(AimingConeShootAbilitySceneViewElementDef == null)
			{
				return null;
			}
			if (_coneElement == null)
			{
				// Created only on the first call; later calls reuse this instance even when the
				// ability differs.
				_coneElement = shootAbility.Repo.Instantiate<ConeAbilitySceneViewElement>(this.AimingConeShootAbilitySceneViewElementDef, null, null, null, false);
			}
			this._coneElement.SetAbility(shootAbility);
			return this._coneElement;
		}

		/// <summary>
		/// Single cone instance shared by every shoot ability passed to GetConeElement.
		/// </summary>
		private ConeAbilitySceneViewElement _coneElement;
	}
}
