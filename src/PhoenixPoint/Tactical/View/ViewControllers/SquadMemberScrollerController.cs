/*
 * Builds and maintains the tactical squad portrait strip. SetScroller splits actors into squad
 * members and others (mind-controlled or spawned), and FillGroup lays each group out in rows of
 * portrait elements. The first FillGroup call starts a per-frame coroutine that works through a
 * queue of actors needing portraits, one at a time. Rendered portraits go through a shared
 * off-screen character builder whose rebuild callback schedules the final render;
 * _currentRenderedActor and _renderingInProgress keep a second render from starting before the
 * first has finished. OnDestroy stops that coroutine.
 */
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities.Statuses;
using Base.Eventus;
using Base.UI;
using Base.Utils.GameConsole;
using Base.Utils.Maths;
using Newtonsoft.Json;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.UI.SoldierPortraits;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewControllers
{
    public class SquadMemberScrollerController : MonoBehaviour
    {
        /// <summary>
        /// Per-actor portrait data: a random background, the static sprite, and either a manual
        /// sprite or a rendered texture, filled in later by the queue.
        /// </summary>
        public class PortraitSprites
        {
            public Sprite Background;
            public Sprite Static;
            public Sprite Portrait;
            public Texture2D RenderedPortrait;
        }

        [LinkableUIAsset]
        public SquadMemberPortraitsRow PortraitsRowPrefab;
        /// <summary>
        /// Row width used by FillGroup; 10 actors with the default of 8 give CeilToInt(1.25) = 2
        /// rows, holding 8 and 2 portraits.
        /// </summary>
        public int MaxPortraitsOnRow = 8;

        [LinkableUIAsset]
        public SquadMemberScrollerElement SquadMemberTemplatePrefab;

        [LinkableUIAsset]
        public SquadMemberScrollerElement SecondarySquadMemberTemplatePrefab;

        [LinkableUIAsset]
        public GameObject PrimaryPortraitsContainer;
        
        [LinkableUIAsset]
        public GameObject SecondaryPortraitsContainer;

        [LinkableUIAsset]
        public ClassTagDef CivilianClassTagDef;
        
        [LinkableUIAsset]
        public BaseEventDef SwitchSound;
        
        [Header("Potrait managing")]
        public SquadPortraitsDef PortraitsDef;
        public TacUnitClassDef CreationTacClassDef;
        public AddonsCharacterBuilder CharBuilderPrefab;
        public Sprite DefaultStatic;
        public Sprite[] SoldierPortraitBackgroundVariants;

        /// <summary>
        /// Raised when a portrait is held down, with the chosen actor, or null if the actor is not
        /// a TacticalActor.
        /// </summary>
        public Action<TacticalActor> OnMemberSwitched;

        private Dictionary<AddonDef, Sprite> _manualPortraitsMap;
        private GameTagDef _mutationTag;
        private GameTagDef _manufacturableTag;
        private AddonsCharacterBuilder _charBuilder;
        /// <summary>
        /// Cache keyed by actor; an entry is created on first display and reused on later
        /// refreshes, so backgrounds stay stable.
        /// </summary>
        private Dictionary<TacticalActor, PortraitSprites> _soldierPortraits = new Dictionary<TacticalActor, PortraitSprites>();
        /// <summary>
        /// Actors waiting for a manual or rendered portrait, drained one per eligible frame by
        /// RenderAndShowPortraitsCrt.
        /// </summary>
        private Queue<TacticalActor> _actorsNeedingPortraits = new Queue<TacticalActor>();
        /// <summary>
        /// Set while the character builder is rebuilding for this actor and cleared by
        /// FinishPortrait; the queue waits while it is non-null.
        /// </summary>
        private TacticalActor _currentRenderedActor;
        /// <summary>
        /// Stays true from RenderPortrait until FinishPortraitCrt stores the texture, so the queue
        /// also waits through the render frames.
        /// </summary>
        private bool _renderingInProgress;
        private IUpdateable _portraitnCrt;

        public void ResetScroller()
        {
            PrimaryPortraitsContainer.gameObject.SetActive(false);
            SecondaryPortraitsContainer.gameObject.SetActive(false);
        }

        /// <summary>
        /// Both groups are hidden first, then each is shown again by its FillGroup call with its
        /// own template prefab.
        /// </summary>
        public void SetScroller(List<TacticalActor> actors, TacticalActor selectedActor)
        {
            ResetScroller();
            var sortedPrimaryBaseMembers = actors.Where(IsActorFromTheSquad).ToList();
            var sortedSecondaryBaseMembers = actors.Where(x => !IsActorFromTheSquad(x)).ToList();
            FillGroup(SquadMemberTemplatePrefab, PrimaryPortraitsContainer, sortedPrimaryBaseMembers, selectedActor, 0, sortedPrimaryBaseMembers.Count);
            FillGroup(SecondarySquadMemberTemplatePrefab, SecondaryPortraitsContainer, sortedSecondaryBaseMembers, selectedActor, 0, sortedSecondaryBaseMembers.Count);
        }

        public void FillGroup(SquadMemberScrollerElement template,
            GameObject parentGroup,
            List<TacticalActor> actors,
            TacticalActor selectedActor,
            int startingIndex,
            int count)
        {            
            // Starts the portrait coroutine lazily, only once per controller; OnDestroy stops it.
            if (_portraitnCrt == null)
            {
                var timing = GameUtl.Game().GetComponent<Game>().Timing;
                _portraitnCrt = timing.Start(RenderAndShowPortraitsCrt(), null);
            }

            parentGroup.gameObject.SetActive(true);

            var actorsToDisplay = actors.GetRange(startingIndex, count);
            int numberOfActors = actors.Count;
            int portraitsDisplayed = 0;
            // Row count comes from the whole list, while portraits come from the requested range.
            var numberOfRows = Mathf.CeilToInt((float)actors.Count / MaxPortraitsOnRow);
            UIUtil.EnsureActiveComponentsInContainer(parentGroup.transform, PortraitsRowPrefab, numberOfRows, row =>
            {
                // portraitsDisplayed is captured by the row callback and advanced after each row,
                // so each row takes the next slice of actorsToDisplay; 10 actors give 8 and then
                // min(8, 2) = 2.
                int numberOfPortraits = Mathf.Min(MaxPortraitsOnRow, numberOfActors - portraitsDisplayed);
                UIUtil.EnsureActiveComponentsInContainer(row.transform, template, actorsToDisplay.GetRange(portraitsDisplayed, numberOfPortraits), (element, actor) =>
                {
                    InitSquadMemberElement(element, actor, selectedActor);
                });
                portraitsDisplayed += numberOfPortraits;
            });
        }

        private void OnDestroy()
        {
            if (_portraitnCrt != null)
            {
                _portraitnCrt.Stop();
                _portraitnCrt = null;
            }
        }

        private bool IsActorFromTheSquad(TacticalActor actor)
        {
            // Squad members are actors with no MindControlStatus and no SpawnedActorTagDef tag;
            // every other actor goes to the secondary group.
            return actor.Status.GetStatus<MindControlStatus>() == null && !actor.GameTags.Any(x => x is SpawnedActorTagDef);
        }

        private void InitSquadMemberElement(SquadMemberScrollerElement element, TacticalActor actor, TacticalActor selected)
        {
            element.InitSquadMemberScrollerElement(actor);
            var portrait = element.SoldierPortrait;
            var button = portrait.SelectedSoldierSlot.GetComponent<PhoenixGeneralButton>();

            // Inactive actors get a disabled, non-interactable button; the selection flag is
            // cleared and set again below only for the selected actor.
            button.IsSelected = false;
            button.IsEnabled = actor.IsActive;
            button.SetInteractable(actor.IsActive);
            portrait.SelectedSoldierSlot.SetSoldierData(actor);
            portrait.SetSoldierPortrait(CreateSoldierSprites(actor));
            portrait.SelectedSoldierSlot.ActorSelected = null;
            if (actor == selected)
            {
                button.IsSelected = true;
            }

            foreach (var standbyIcon in element.StandByIcons)
            {
                standbyIcon.SetActive(actor.IsOnStandBy);
            }

            foreach (var overwatchIcon in element.OverwatchIcons)
            {
                overwatchIcon.SetActive(actor.Status.HasStatus<OverwatchStatus>());
            }

            List<string> viewElementNames = new List<string>();
            foreach (var viewElementDef in actor.ClassViewElementDefs)
            {
                viewElementNames.Add(viewElementDef.DisplayName2.Localize());
            }
            // Class names are localized and joined with a backslash, and the tooltip shows the
            // upper-cased name on the first line and these names on the second.
            string className = string.Join("\\", viewElementNames);

            element.MemberTooltip.TipText = actor.DisplayName.ToUpper() + Environment.NewLine + className;
            // Selection happens when a press-and-hold starts, not on click; a click only resets
            // the button animations.
            button.PointerHold = (holdStart =>
            {
                if (holdStart)
                {
                    portrait.OnActorSelected(actor);
                    SelectMember(actor);
                }
            });
            button.PointerClicked = (() =>
            {
                button.ResetButtonAnimations();
            });
            button.ResetButtonAnimations();
        }

        public void PlaySquadSwitchSound()
        {
            GameUtl.Game()?.GetComponent<EventusManager>().PlayEventDirect(SwitchSound, this);
        }

        private void SelectMember(ICommonActor actor)
        {
            TacticalActor tacticalActor = actor as TacticalActor;
            OnMemberSwitched?.Invoke(tacticalActor);
        }

        /// <summary>
        /// Returns the cached sprites, or creates them with a background picked via the shared game
        /// Random and queues the actor once for its proper portrait.
        /// </summary>
        private PortraitSprites CreateSoldierSprites(TacticalActor actor)
        {
            PortraitSprites sprites = null;
            if (!_soldierPortraits.TryGetValue(actor, out sprites))
            {
                System.Random random = GameUtl.Game().GetComponent<SharedData>().Random;
                sprites = new PortraitSprites()
                {
                    Background = SoldierPortraitBackgroundVariants[Global.Range(random, 0, SoldierPortraitBackgroundVariants.Length)],
                    Static = DefaultStatic,
                };

                _soldierPortraits[actor] = sprites;
                _actorsNeedingPortraits.Enqueue(actor);
            }

            return sprites;
        }

        /// <summary>
        /// Queues every cached actor again; already-queued actors may then appear twice and be
        /// processed twice.
        /// </summary>
        private void ForceRecapturePortraits()
        {
            foreach(var actor in _soldierPortraits)
            {
                _actorsNeedingPortraits.Enqueue(actor.Key);
            }
        }

        /// <summary>
        /// Waits one frame, then on each frame takes at most one queued actor, only when no rebuild
        /// or render is pending.
        /// </summary>
        private IEnumerator<NextUpdate> RenderAndShowPortraitsCrt()
        {
            yield return NextUpdate.NextFrame;
            while (true)
            {
                if (_actorsNeedingPortraits != null && 
                    _actorsNeedingPortraits.Count > 0 &&
                    _currentRenderedActor == null &&
                    !_renderingInProgress)
                {
                    // The actor is dequeued whatever SetupProperPortrait does, so a skipped or
                    // failed portrait is not retried unless queued again.
                    SetupProperPortrait(_actorsNeedingPortraits.Peek());
                    _actorsNeedingPortraits.Dequeue();
                }

                yield return NextUpdate.NextFrame;
            }
        }

        private void SetupProperPortrait(TacticalActor actor)
        {
            var sprites = _soldierPortraits[actor];
            var mode = actor
                .TacticalActorView
                .TacticalActorViewDef
                .PortraitSource;
            switch (mode)
            {
                // Static mode keeps the background and static sprite set in CreateSoldierSprites.
                case TacticalActorViewDef.PortraitMode.Static:
                    return;
                case TacticalActorViewDef.PortraitMode.ManualPortrait:
                    var manualPortrait = TryFindFakePortrait(actor);
                    // A missing manual portrait is logged, but null is still stored and shown.
                    if (manualPortrait == null)
                    {
                        Debug.LogError($"Manual portrait needed for {actor}, none is found!");
                    }
                    sprites.Portrait = manualPortrait;
                    UpdatePortraitForSoldier(actor);
                    break;
                case TacticalActorViewDef.PortraitMode.RenderedPortrait:
                    if (_renderingInProgress)
                    {
                        return;
                    }
                    RenderPortrait(actor);
                    break;
                case TacticalActorViewDef.PortraitMode.NoPortrait:
                    Debug.LogError($"Portrait needed for {actor}, but he is set up as PortraitMode.NoPortrait! Are you using cheats?");
                    break;
            }
        }

        /// <summary>
        /// Builds the head-part-to-sprite map once from PortraitsDef; if a head part is listed
        /// twice, the later entry wins. Returns the sprite of the first addon on the actor that is
        /// in the map, otherwise null.
        /// </summary>
        private Sprite TryFindFakePortrait(TacticalActor actor)
        {
            if (_manualPortraitsMap == null)
            {
                _manualPortraitsMap = new Dictionary<AddonDef, Sprite>();
                foreach(var manualPairing in PortraitsDef.ManualPortraits)
                {
                    _manualPortraitsMap[manualPairing.HeadPart] = manualPairing.Portrait;
                }
            }

            foreach(var addon in actor.AddonsManager.RootAddon)
            {
                if (_manualPortraitsMap.ContainsKey(addon.AddonDef))
                {
                    return _manualPortraitsMap[addon.AddonDef];
                }
            }

            return null;
        }

        /// <summary>
        /// Marks rendering as busy first, then rebuilds the shared builder with the actor's
        /// portrait items; FinishPortrait runs when the builder reports the rebuild is done.
        /// </summary>
        private void RenderPortrait(TacticalActor actor)
        {
            _renderingInProgress = true;
            // The builder is created once and reused for every render, placed at (1000, 1000,
            // 1000) with rigidbody and joint processing off, and hooked to FinishPortrait.
            if (_charBuilder == null)
            {
                _charBuilder = GameObject.Instantiate(CharBuilderPrefab);
                _charBuilder.OnCharacterRebuilded += FinishPortrait;
                _charBuilder.transform.position = new Vector3(1000, 1000, 1000);
                _charBuilder.ProcessRigidbodiesAndJoints = false;
            }

            _charBuilder.gameObject.SetActive(true);

            var items = actor.AddonsManager.RootAddon.Select(a => a.AddonDef)
                .OfType<ItemDef>()
                .Where(a => NeededForPortrait(a));
           _currentRenderedActor = actor;

            // Tags are cleared before the rebuild; the actor's own tags are copied in later by
            // FinishPortraitCrt.
            _charBuilder.AddonsManager.GameTags.Clear();
            bool isInFootwear = false;
            CommonCharacterUtils.RebuildCharacter(_charBuilder, items);
            CommonCharacterUtils.DisplayCharacter(_charBuilder, CreationTacClassDef, out isInFootwear);
            _charBuilder.StartRebuildCharacter();
        }

        /// <summary>
        /// Updates the first active child portrait controller showing this actor; if none is shown,
        /// the cached sprites are used on the next display.
        /// </summary>
        private void UpdatePortraitForSoldier(TacticalActor actor)
        {            
            var portraits = gameObject.GetComponentsInChildren<SquadMemberPortraitController>();
            foreach (var portrait in portraits)
            {
                if (portrait.Actor == actor)
                {
                    portrait.UpdatePortrait(_soldierPortraits[actor]);
                    break;
                }
            }
        }

        /// <summary>
        /// Ignores rebuild callbacks when no render is pending; otherwise it hands the actor to a
        /// coroutine and clears _currentRenderedActor, while _renderingInProgress still blocks the
        /// queue.
        /// </summary>
        private void FinishPortrait()
        {
            if (_currentRenderedActor == null)
            {
                return;
            }

            var timing = GameUtl.Game().GetComponent<Game>().Timing;
            timing.Start(FinishPortraitCrt(_currentRenderedActor));
            _currentRenderedActor = null;
        }

        private IEnumerator<NextUpdate> FinishPortraitCrt(TacticalActor actor)
        {
            if (actor == null)
            {
                yield break;
            }

            // Copies the actor's tags onto the builder and waits a frame before capturing.
            _charBuilder.AddonsManager.GameTags.Clear();
            _charBuilder.AddonsManager.GameTags.AddRange(actor.GameTags, GameTagAddMode.ReplaceExistingExclusive);

            yield return NextUpdate.NextFrame;
            // For the capture, every active scene light is switched off and ambient and reflection
            // intensity are set to 0, so only the lights picked on the builder are lit; all of
            // this is restored after the render.
            HashSet<Light> deactivatedLights = new HashSet<Light>();
            var lights = GameObject.FindObjectsOfType<Light>();
            var ambient = RenderSettings.ambientIntensity;
            var reflection = RenderSettings.reflectionIntensity;
            RenderSettings.ambientIntensity = 0;
            RenderSettings.reflectionIntensity = 0;
            foreach (var light in lights)
            {
                if (light.isActiveAndEnabled)
                {
                    deactivatedLights.Add(light);
                    light.gameObject.SetActive(false);
                }
            }

            var lightsPicker = _charBuilder.GetComponentInChildren<LightsPicker>(true);
            lightsPicker.PickLights();
            // A random entry of RenderParamsList is used for each render, so recaptures may
            // differ.
            var renderingParams = UnityUtil.GetRandomElement(PortraitsDef.RenderParamsList);
            var portrait = SoldierPortraitUtil.RenderSoldierNoCopy(_charBuilder.gameObject, renderingParams, lightsPicker.UsedCamera);
            _charBuilder.gameObject.SetActive(false);

            // Any previous texture for this actor is destroyed before being replaced.
            if (_soldierPortraits[actor].RenderedPortrait != null)
            {
                GameObject.Destroy(_soldierPortraits[actor].RenderedPortrait);
            }
            _soldierPortraits[actor].RenderedPortrait = portrait;
            UpdatePortraitForSoldier(actor);
            // Clearing the busy flag here lets the queue start the next portrait on a following
            // frame.
            _renderingInProgress = false;
            foreach (var light in deactivatedLights)
            {
                light.gameObject.SetActive(true);
            }
            lightsPicker.DisableAllControlledLights();
            RenderSettings.ambientIntensity = ambient;
            RenderSettings.reflectionIntensity = reflection;
        }

        /// <summary>
        /// Decides which equipped items the portrait builder receives: mutation-tagged items
        /// always, weapons never, non-manufacturable items never, and manufacturable items only if
        /// none of their item-slot bindings is named "Head" or "HeadAttachment".
        /// </summary>
        private bool NeededForPortrait(AddonDef addonDef)
        {
            // Both shared tags are fetched lazily on first use and kept.
            if (_mutationTag == null)
            {
                _mutationTag = GameUtl.GameComponent<SharedData>().SharedGameTags.AnuMutationTag;
            }

            if (_manufacturableTag == null)
            {
                _manufacturableTag = GameUtl.GameComponent<SharedData>().SharedGameTags.ManufacturableTag;
            }

            if (addonDef.Tags.Contains(_mutationTag))
                return true;

            if (addonDef is WeaponDef)
                return false;

            if (!addonDef.Tags.Contains(_manufacturableTag))
                return false;

            foreach (AddonDef.RequiredSlotBind slotBind in addonDef.RequiredSlotBinds)
            {
                if (!(slotBind.RequiredSlot is ItemSlotDef itemSlot))
                    continue;

                if (itemSlot.SlotName == "Head")
                    return false;

                if (itemSlot.SlotName == "HeadAttachment")
                    return false;
            }

            return true;
        }

        [ConsoleCommand(Command = "recapture_portraits", Description = "regenerates portraits")]
        public static void ReCapturePortraits(IConsole console)
        {
            // Exits quietly when the current level has no TacticalLevelController.
            TacticalLevelController level = GameUtl.CurrentLevel().GetComponent<TacticalLevelController>();
            if (level == null)
                return;
            level.View.TacticalModules.SquadManagementModule.SquadMemberScroller.ForceRecapturePortraits();
        }
    }
}
