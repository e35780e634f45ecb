/*
 * Scripts the first tactical mission's tutorial as one coroutine that pauses until the player
 * performs each requested step. Setup comes first: the two Phoenix soldiers are made immortal and
 * lose the listed abilities, return fire is switched off, and mission objectives are hidden. Each
 * step then opens a popup from the PopupData def and waits for a specific move, selection, shot,
 * ability use or end of turn, with target spots taken from the PxPosition transforms. Alien
 * behaviour in the scripted turns is driven by forced actions queued on the alien faction. Once
 * every alien is dead, a vehicle replaces a scene prop, and when both soldiers have boarded it the
 * player factions win and the game ends.
 */
using System.Collections.Generic;
using Base;
using Base.Core;
using Base.Defs;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Levels.ActorDeployment;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.ActorDeployment;
using PhoenixPoint.Tactical.View.ViewStates;
using UnityEngine;

namespace PhoenixPoint.Tactical.Tutorial
{
	[System.Serializable]
	public class PopupData
	{
		public Base.UI.LocalizedTextBind Title;
		public Base.UI.LocalizedTextBind Text;
		public Sprite Image;
		public bool HasCloseButton;
		public PopupScreenPosition ScreenPosition;
	}

	public class FirstTacticalTutorialPopupDataDef : BaseDef
	{
		public PopupData UnitMovement;
		public PopupData EnemySpotting;
		public PopupData UnitSelection;
		public PopupData MovementAndActionPoints;
		public PopupData NormalShooting;
		public PopupData StandbyAbility;
		public PopupData EndTurn;
		public PopupData HealthBar;
		public PopupData Cover;
		public PopupData FreeAimShooting;
		public PopupData VehicleEvacuation;
	}

	public class FirstTacticalTutorial : TacticalTutorial
	{
		[Header("General")]
		public FirstTacticalTutorialPopupDataDef PopupData;

		public TacticalAbilityDef StandByAbilityDef;

		public GameTagDef GunWeaponTagDef;

		public TacActorDef ScarabActorDef;

		public GameObject ScarabProp;

		public AIEvaluationStatusDef AiEvaluationStatusDef;

		public TacStatusDef DisabledStatusDef;

		public TacticalAbilityDef[] TacticalAbilityDefsToRemove;

		[Header("Deploy Zones")]
		public TacticalDeployZone PxAssaultDeployZone0;

		public TacticalDeployZone PxAssaultDeployZone1;

		public TacticalDeployZone AlnGunnerDeployZone0;

		public TacticalDeployZone AlnGunnerDeployZone1;

		public TacticalDeployZone AlnBrawlerDeployZone0;

		public TacticalDeployZone AlnBrawlerDeployZone1;

		public TacticalDeployZone AlnBrawlerDeployZone2;

		[Header("Target Positions")]
		public Transform PxPosition0;

		public Transform PxPosition1;

		public Transform PxPosition2;

		public Transform PxPosition3;

		public Transform PxPosition4;

		public Transform AlnPosition0;

		public Transform AlnPosition1;

		public Transform AlnPosition2;

		/// <summary>
		/// Each actor property calls GetActor on its deploy zone every time it is read; nothing is
		/// cached in a field.
		/// </summary>
		private TacticalActor _pxAssault0 => GetActor(PxAssaultDeployZone0);

		private TacticalActor _pxAssault1 => GetActor(PxAssaultDeployZone1);

		private TacticalActor _alnGunner0 => GetActor(AlnGunnerDeployZone0);

		private TacticalActor _alnGunner1 => GetActor(AlnGunnerDeployZone1);

		private TacticalActor _alnBrawler0 => GetActor(AlnBrawlerDeployZone0);

		private TacticalActor _alnBrawler1 => GetActor(AlnBrawlerDeployZone1);

		private TacticalActor _alnBrawler2 => GetActor(AlnBrawlerDeployZone2);

		protected override IEnumerator<NextUpdate> TutorialSequence()
		{
			// Starts loading the vehicle's assets at the very beginning, well before SpawnScarab
			// needs them at the end of the sequence.
			base._level.AssetsLoader.StartLoadingRoots(Global.Enumerate(ScarabActorDef), this);
			// Return fire stays disabled for the rest of the tutorial; nothing below turns it back
			// on.
			base._level.IsReturnFireEnabled = false;

			MakeActorImmortal(_pxAssault0);
			MakeActorImmortal(_pxAssault1);

			RemoveUnwantedPlayerCharacterAbilities(_pxAssault0);
			RemoveUnwantedPlayerCharacterAbilities(_pxAssault1);

			// Brawlers keep walking when they spot an actor, so the forced move orders queued
			// later are not cut short by spotting.
			_alnBrawler0.OverrideShouldStopMovingOnActorSpotted = false;
			_alnBrawler1.OverrideShouldStopMovingOnActorSpotted = false;
			_alnBrawler2.OverrideShouldStopMovingOnActorSpotted = false;

			// Mission objectives stay off through the scripted part and are switched back on after
			// the second alien turn.
			base._view.TacticalModules.ObjectivesModule.UseMissionObjectives = false;
			base._view.TacticalModules.ObjectivesModule.ClearObjectives();

			yield return _timing.Call(WaitForCutsceneEnd());
			
			yield return _timing.Call(WaitForUIState(typeof(UIStateCharacterSelected)));
			SelectActor(_pxAssault1);
			// All UI modules are locked for two seconds after the first selection, then unlocked
			// just before the first popup opens.
			Base.Global.ForEach(_view.TacticalModules.GetAllModules(), m => SetModuleInteractable(m, false));
			yield return _timing.Call(WaitForSeconds(2f));

			Base.Global.ForEach(_view.TacticalModules.GetAllModules(), m => SetModuleInteractable(m, true));
			OpenPopup(PopupData.UnitMovement);

			yield return _timing.Call(WaitForMoveAbility(_pxAssault1, PxPosition0.position, false));

			OpenPopup(PopupData.EnemySpotting);

			yield return _timing.Call(WaitForPopupManualClose());

			OpenPopup(PopupData.UnitSelection);

			yield return _timing.Call(WaitForActorSelected(_pxAssault0));

			OpenPopup(PopupData.MovementAndActionPoints);
			yield return _timing.Call(WaitForMoveAbility(_pxAssault0, PxPosition1.position));

			OpenPopup(PopupData.NormalShooting);

			yield return _timing.Call(WaitForShootAbility(_pxAssault0, _alnGunner1, true));

			OpenPopup(PopupData.StandbyAbility);

			yield return _timing.Call(WaitForSimpleAbility(_pxAssault0, StandByAbilityDef, ObjectivesData.UseStandByAbility.Localize(), _standByActions));
			yield return _timing.Call(WaitForActorSelected(_pxAssault1));

			TacticalFaction alienFaction = _alnGunner0.TacticalFaction;
			// The attack is queued during the player turn, so it runs on the alien turn that
			// follows the end-turn step; gunner0 fires from where it stands, at assault1, with a
			// gun-tagged weapon.
			alienFaction.EnqueueForcedAIAction(CreateAttackForcedAIAction(_alnGunner0.Pos, _alnGunner0, _pxAssault1, GunWeaponTagDef));
			OpenPopup(PopupData.EndTurn);

			yield return _timing.Call(WaitForEndTurn());
			ClosePopup();

			yield return _timing.Call(WaitForFactionTurn(alienFaction));

			yield return _timing.Call(WaitForUIState(typeof(UIStateCharacterSelected)));
			SelectActor(_pxAssault1);

			OpenPopup(PopupData.HealthBar);

			yield return _timing.Call(WaitForPopupManualClose());

			OpenPopup(PopupData.Cover);
			yield return _timing.Call(WaitForMoveAbility(_pxAssault1, PxPosition2.position));

			OpenPopup(PopupData.FreeAimShooting);
			yield return _timing.Call(WaitForShootAbilityFPS(_pxAssault1, _alnGunner0, PxPosition2.position, targetDies: true));

			ClosePopup();

			yield return _timing.Call(WaitForMoveAbility(_pxAssault1, PxPosition3.position));
			yield return _timing.Call(WaitForActorSelected(_pxAssault0));
			yield return _timing.Call(WaitForMoveAbility(_pxAssault0, PxPosition4.position));

			// Queued before the second end turn, so the three brawlers walk to their AlnPosition
			// targets on the next alien turn.
			alienFaction.EnqueueForcedAIAction(CreateMoveToPositionForcedAIAction(_alnBrawler0, AlnPosition0.position));
			alienFaction.EnqueueForcedAIAction(CreateMoveToPositionForcedAIAction(_alnBrawler1, AlnPosition1.position));
			alienFaction.EnqueueForcedAIAction(CreateMoveToPositionForcedAIAction(_alnBrawler2, AlnPosition2.position));

			yield return _timing.Call(WaitForEndTurn());

			yield return _timing.Call(WaitForFactionTurn(alienFaction));

			// From here on, player input and objectives are back to normal, and the mission plays
			// out freely until no alien actor is left alive.
			_input.ClearOverrideInputSet();
			_view.TacticalModules.ObjectivesModule.UseMissionObjectives = true;
			TacticalTutorialUI.Instance.HighlightElement(_view.TacticalModules.ObjectivesModule.ObjectivesContainer.transform as RectTransform);

			// Polls once per frame instead of waiting for an event.
			while (alienFaction.HasAliveActors<TacticalActor>())
			{
				yield return NextUpdate.NextFrame;
			}

			yield return _timing.Call(WaitForUIState(typeof(UIStateCharacterSelected)));
			_input.ClearOverrideInputSet();
			// The prop stands in the scene as a placeholder; it is hidden, and the real vehicle
			// actor is spawned at its exact position and rotation.
			ScarabProp.SetActive(false);
			TacticalActor scarab = SpawnScarab(ScarabProp.transform.position, ScarabProp.transform.rotation) as TacticalActor;
			scarab.Status.ApplyStatus(AiEvaluationStatusDef);
			scarab.Status.ApplyStatus(DisabledStatusDef);

			// With its selection colliders switched off, the vehicle cannot be picked by clicking
			// it.
			Base.Global.ForEach(scarab.TacticalActorViewBase.SelectionColliders, c => c.gameObject.SetActive(false));

			// Waits until the map has been fully refreshed with the new actor before making it
			// immortal and stripping its abilities.
			yield return scarab.Timing.Call(scarab.Map.WaitForMapUpdate(TacticalMap.MapUpdateRequest.Everything("Scarab spawned.")));
			
			MakeActorImmortal(scarab);
			RemoveUnwantedPlayerCharacterAbilities(scarab);

			OpenPopup(PopupData.VehicleEvacuation);

			// Boarding spot is two units behind the vehicle along its forward axis; for example, a
			// vehicle at (10,0,5) facing +z gives (10,0,3).
			Vector3 enterVehiclePos = scarab.Pos - scarab.transform.forward * 2f;
			AddGroundMarker(enterVehiclePos, _arrowsMarker);
			_pxAssault0.TacticalActorView.DoCameraChaseParam(null, enterVehiclePos);
			
			// Runs once per frame until both soldiers are mounted; the arrow points at the
			// EnterVehicle button only while the selected actor stands exactly on the boarding
			// spot in the character-selected state, and is removed otherwise.
			while (!_pxAssault0.IsMounted || !_pxAssault1.IsMounted)
			{
				if (Utl.Equals(_view.SelectedActor.Pos, enterVehiclePos) && base.GetUIState<UIStateCharacterSelected>() != null)
				{
					EnterVehicleAbility vehicleAbility = _view.SelectedActor.GetAbility<EnterVehicleAbility>();
					RectTransform enterVehicleAbilityBtn = _view.TacticalModules.AbilitiesModule.GetButtonForAbility(vehicleAbility).transform as RectTransform;
					TacticalTutorialUI.Instance.PlaceArrow(enterVehicleAbilityBtn.GetRectMiddleCenter(), Vector2.down);
				}
				else
				{
					UnityUtil.Ref(TacticalTutorialUI.Instance)?.RemoveArrow();
				}

				yield return NextUpdate.NextFrame;
			}

			TacticalTutorialUI.Instance.RemoveArrow();
			
			ClearGroundMarkers();
			ClosePopup();

			// Before the game ends, player factions are set to have won and all other factions to
			// have lost.
			foreach (TacticalFaction faction in base._level.Factions)
			{
				faction.State = (faction.IsControlledByPlayer ? TacFactionState.Won : TacFactionState.Defeated);
			}

			// Save and load are re-enabled before GameOver is called.
			GameUtl.GameComponent<PhoenixGame>().SaveManager.IsSaveLoadEnabled = true;
			base._level.GameOver();
		}

		private void RemoveUnwantedPlayerCharacterAbilities(TacticalActor actor)
		{
			// An empty list returns at once, leaving the actor's abilities untouched.
			if (TacticalAbilityDefsToRemove.Length == 0)
				return;

			foreach (var abilityDef in TacticalAbilityDefsToRemove)
			{
				TakeAwayAbilitiesWithDef(actor, abilityDef);
			}
		}
		
		private TacticalActorBase SpawnScarab(Vector3 position, Quaternion rotation)
		{
			// Instance data is initialized before spawning; the vehicle joins assault0's faction
			// and participant kind, so it spawns on the player's side.
			ActorDeployData actorDeployData = new ActorDeployData(ScarabActorDef);
			actorDeployData.InitializeInstanceData();
			return TacticalDeployZone.SpawnActor(actorDeployData.ComponentSetDef, actorDeployData.InstanceData, _pxAssault0.TacticalFaction.TacticalFactionDef, _pxAssault0.TacticalFaction.ParticipantKind, position, rotation, null);
		}
	}
}
