/*
 * Drives one character on the tactical map: its stats and body slots, carried items and
 * encumbrance, turn start and end, the stand-by status, willpower gains and losses, damage
 * reactions, death and wreck pieces, aiming IK, and saving and restoring its state through
 * instance data. Setup runs through Initialize (item events), SetupStats (creates CharacterStats),
 * PrepareEnterPlay (stand-by ability, body-part and level subscriptions) and OnEnterPlay (stat and
 * status subscriptions, enter-play animation). OnExitPlay and Die undo those subscriptions. Most
 * handlers share CharacterStats, AbilityTraits and the stand-by status, and many of them end by
 * calling UpdateStats or TrySetStandBy to keep those consistent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base;
using Base.AI;
using Base.AI.Defs;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Abilities;
using Base.Entities.Statuses;
using Base.Input;
using Base.Levels;
using Base.Serialization.General;
using Base.UI;
using Base.UI.MessageBox;
using Base.Utils;
using Base.Utils.GameConsole;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Levels.ActorDeployment;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.StructuralTargets;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Eventus;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.ActorDeployment;
using PhoenixPoint.Tactical.Levels.Destruction;
using PhoenixPoint.Tactical.Levels.Mist;
using PhoenixPoint.Tactical.Levels.PathProcessors;
using RootMotion.FinalIK;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PhoenixPoint.Tactical.Entities;

/// <summary>
/// A tactical character actor built on TacticalActorBase. It is also the turn-based, stat-holding,
/// target-dummy, unit-result and highlightable object that level code calls into.
/// </summary>
[SerializeType(InheritCustomCreateFrom = typeof(TacticalActorBase))]
public class TacticalActor : TacticalActorBase, ITurnBased, ICommonActor, StatHolder, ITargetDummyProvider, IUnitResultHolder, IHighlightable
{
	[ConsoleVariable(Alias = "god_mode")]
	public static bool ConsoleVar_GodMode { get; set; } = false;

	/// <summary>
	/// Backing value for ConsoleVar_WeaponSpread, which its setter always keeps within 0..1.
	/// </summary>
	private static float consoleVar_WeaponSpread = 1f;

	[SerializeMember]
	public bool OverrideShouldStopMovingOnActorSpotted { get; set; } = true;

	/// <summary>
	/// Serialized so the enter-play ability plays at most once, even across save and load.
	/// </summary>
	[SerializeMember]
	private bool _enterPlayAbilityPlayed;

	public bool FPSMode;

	/// <summary>
	/// Aim target transforms created on demand per AimIK component by GetAimIKTargetTransform; Die
	/// destroys their game objects.
	/// </summary>
	private readonly Dictionary<AimIK, Transform> _aimIKTargets = new Dictionary<AimIK, Transform>();

	/// <summary>
	/// Renderers of the baked wreck pieces, indexed in step with _validHulkParts.
	/// </summary>
	private MeshRenderer[] _hulkParts;

	/// <summary>
	/// Per-piece flag, serialized, that marks which wreck pieces still exist; InitHulkParts reads
	/// it after a load to destroy pieces that were already gone.
	/// </summary>
	[SerializeMember]
	private bool[] _validHulkParts;

	public List<EquipmentItemTagStatModification> ItemTagModifications = new List<EquipmentItemTagStatModification>();

	private readonly List<TacticalAbilityCostModification> _abilityCostModifications = new List<TacticalAbilityCostModification>();

	private readonly List<DamageKeywordPair> _bonusDamageKeywords = new List<DamageKeywordPair>();

	public readonly List<string> AbilityTraits = new List<string>();

	/// <summary>
	/// Turn marker trait: RestartAbilities consumes it once instead of resetting traits and action
	/// points. ProcessInstanceData and RestartAbilities use the same text as a literal.
	/// </summary>
	public const string DoNotResetThisTurnTrait = "DoNotResetThisTurn";

	/// <summary>
	/// Last shader passed to SetSpecialShader, reapplied to the slots whenever the selected
	/// equipment changes.
	/// </summary>
	private Shader _specialShader;

	/// <summary>
	/// Cached result of GetUsableHands. It is only valid while _usableHandsDirty is false.
	/// </summary>
	private int _usableHands;

	private bool _usableHandsDirty;

	public TacticalActorDef TacticalActorDef => this.Def<TacticalActorDef>();

	public override bool IsActive => base.IsActive && !Status.HasStatus<EvacuatedStatus>();

	public bool IsOnStandBy => HasStatus(CommonHelpers.GetSharedGameTags().StandByStatusDef);

	public CharacterBodyState BodyState { get; protected set; }

	public EquipmentComponent Equipments { get; protected set; }

	public TacticalNavigationComponent TacticalNav => (TacticalNavigationComponent)NavigationComponent;

	public TacticalPerception TacticalPerception => (TacticalPerception)TacticalPerceptionBase;

	public CharacterTargetDummy TargetDummy => TacticalPerception.TargetDummy;

	public ITargetDummy ITargetDummy => TargetDummy;

	public bool IsDummyReady => base.gameObject.activeSelf && TargetDummy != null;

	public TacticalActorView TacticalActorView => (TacticalActorView)TacticalActorViewBase;

	public LevelProgression LevelProgression { get; protected set; }

	public AimIK AimIK { get; protected set; }

	public TacActorEventusComponent TacActorEventusComponent => GetComponent<TacActorEventusComponent>();

	public CharacterStats CharacterStats { get; private set; }

	/// <summary>
	/// Example: willpower 10 with a multiplier of 1.5 gives an overcharge capacity of 15.
	/// UpdateStats passes this value on as a stat bound.
	/// </summary>
	public float WillpowerOverchargedCapacity => (float)CharacterStats.Willpower * TacticalActorDef.WillPointsOverchargeCapacityMultiplier;

	/// <summary>
	/// Action points scaled by the navigation factor that CalculateEncumberanceFactor sets. For
	/// example, 4 AP at factor 0.8 gives 3.2, which is still at least 1, so TrySetStandBy will not
	/// apply stand-by.
	/// </summary>
	public float MaxMoveRange => (float)CharacterStats.ActionPoints * TacticalNav.DistanceToAPFactor;

	public float MaxMoveAndActRange => GetMaxMoveAndActRange(Equipments.SelectedEquipment);

	public float MaxActionPoints => (float)CharacterStats.ActionPoints.Max * TacticalNav.DistanceToAPFactor;

	public bool IsControlledByPlayer => TacticalFaction.IsControlledByPlayer;

	public bool IsControlledByAI => TacticalFaction.IsControlledByAI;

	public bool ConsiderForGameEnd => TacticalActorDef.ConsiderForGameEnd;

	public IdleAbility IdleAbility => GetAbility<IdleAbility>();

	/// <summary>
	/// Both the per-instance override and the def flag must be true for spotting another actor to
	/// stop movement.
	/// </summary>
	public bool ShouldStopMovingOnActorSpotted => OverrideShouldStopMovingOnActorSpotted && TacticalActorDef.ShouldStopMovingOnActorSpotted;

	public bool CurrentlyAiming => Animator.GetInteger("TravelType") == 7 || Animator.GetInteger("ShootSegmentType") == 5;

	[ConsoleVariable(Alias = "weapon_spread", Description = "'in range [0, 1] (0 - no spread, 1 - 100% spread)'")]
	public static float ConsoleVar_WeaponSpread
	{
		get
		{
			return consoleVar_WeaponSpread;
		}
		set
		{
			// Values are clamped, so setting 1.7 stores 1 and setting -0.2 stores 0.
			consoleVar_WeaponSpread = Mathf.Clamp01(value);
		}
	}

	public event Action<TacticalAbility> AbilityExecutedEvent;

	/// <summary>
	/// Plain mean of the armor values over all health slots. With no health slots this is 0/0 in
	/// float arithmetic, which gives NaN.
	/// </summary>
	public override float GetAverageArmor()
	{
		float armorSum = 0f;
		int slotCount = 0;
		foreach (ItemSlot healthSlot in BodyState.GetHealthSlots())
		{
			armorSum += (float)healthSlot.GetArmor().Value;
			slotCount++;
		}
		return armorSum / slotCount;
	}

	public override float GetMinArmor()
	{
		// Start value for the minimum search; it is also what the method returns when there are no
		// health slots.
		float minArmor = 10000f;
		foreach (ItemSlot healthSlot in BodyState.GetHealthSlots())
		{
			if ((float)healthSlot.GetArmor().Value < minArmor)
			{
				minArmor = (float)healthSlot.GetArmor().Value;
			}
		}
		return minArmor;
	}

	public void SetUsableHandsDirty()
	{
		_usableHandsDirty = true;
	}

	/// <summary>
	/// Lazily recomputed: hands provided by all body slots minus the rounded values of every
	/// UnusableHandStatus, floored at 0. For example, 2 provided with one status of value 1 gives
	/// 1, and a status of value 3 gives 0.
	/// </summary>
	public int GetUsableHands()
	{
		if (_usableHandsDirty)
		{
			int lostHands = 0;
			foreach (UnusableHandStatus unusableHandStatus in Status.GetStatuses<UnusableHandStatus>())
			{
				lostHands += Mathf.RoundToInt(unusableHandStatus.Value);
			}
			int providedHands = 0;
			// The freeze-aspect-stats state is passed to each slot so that frozen aspects can
			// report their hand count accordingly.
			bool freezeAspectStatsStatus = Status.HasStatus<FreezeAspectStatsStatus>();
			foreach (ItemSlot slot in BodyState.GetSlots())
			{
				providedHands += slot.GetHandsProvided(freezeAspectStatsStatus);
			}
			_usableHands = providedHands - lostHands;
			if (_usableHands < 0)
			{
				_usableHands = 0;
			}
			_usableHandsDirty = false;
		}
		return _usableHands;
	}

	/// <summary>
	/// After the faction changes, stand-by is re-evaluated, because TrySetStandBy depends on the
	/// turn owner and the viewer faction.
	/// </summary>
	public override void SetFaction(TacticalFaction faction, TacMissionParticipant missionParticipant)
	{
		base.SetFaction(faction, missionParticipant);
		TrySetStandBy(true);
	}

	/// <summary>
	/// Any status other than stand-by re-checks stand-by. Skipping stand-by itself means that
	/// applying or removing it does not trigger another check.
	/// </summary>
	private void OnStatusesChanged(Status status)
	{
		StatusDef standByStatusDef = CommonHelpers.GetSharedGameTags().StandByStatusDef;
		if (status.Def != standByStatusDef)
		{
			TrySetStandBy(true);
		}
	}

	/// <summary>
	/// A drop in action points asks TrySetStandBy to apply stand-by; a rise, or no change, asks it
	/// to remove stand-by.
	/// </summary>
	private void OnActionPointsChanged(BaseStat stat, StatChangeType change, float prevValue, float unclampedValue)
	{
		TrySetStandBy(stat < prevValue);
	}

	/// <summary>
	/// Only changes of the zero-valued StatChangeType are handled. The AP ratio is kept across the
	/// new bounds: 8 of 16 AP (ratio 0.5) becomes 10 of a new maximum of 20.
	/// </summary>
	private void OnSpeedChanged(BaseStat stat, StatChangeType change, float prevValue, float unclampedValue)
	{
		if (change != 0)
		{
			return;
		}
		float ratio = CharacterStats.ActionPoints.Ratio;
		UpdateStats();
		CharacterStats.ActionPoints.Set(ratio * (float)CharacterStats.ActionPoints.Max, triggerStatChangeEvent: true);
	}

	/// <summary>
	/// Only rises in willpower matter. After UpdateStats recomputes the bounds from the new
	/// willpower, the rounded gain is added to will points, capped at their maximum. Drops leave
	/// will points unchanged.
	/// </summary>
	private void OnWillpowerChanged(BaseStat stat, StatChangeType change, float prevValue, float unclampedValue)
	{
		if (change != 0)
		{
			return;
		}
		float willpowerDelta = stat - prevValue;
		if (!Utl.LesserThanOrEqualTo(willpowerDelta, 0f))
		{
			UpdateStats();
			CharacterStats.WillPoints.AddRestrictedToMax(BaseStat.RoundUsingMode(willpowerDelta, stat.RoundingMode));
		}
	}

	/// <summary>
	/// Works only during this actor's own turn while the turn is playing; otherwise it returns
	/// false. It applies stand-by to an active, viewer-faction actor whose move range is below 1,
	/// and removes stand-by once the range reaches 1. Actors with the "terminal" trait are never
	/// changed. It returns true only when it applied or removed the status.
	/// </summary>
	public bool TrySetStandBy(bool active)
	{
		if (!DuringOwnTurn || !TacticalLevel.TurnIsPlaying)
		{
			return false;
		}
		TacStatus status = Status.GetStatus<TacStatus>(CommonHelpers.GetSharedGameTags().StandByStatusDef);
		if (active)
		{
			if (IsActive && IsFromViewerFaction && Utl.LesserThan(MaxMoveRange, 1f) && !HasAbilityTrait("terminal") && status == null)
			{
				Status.ApplyStatus(SharedData.SharedGameTags.StandByStatusDef, null, null);
				return true;
			}
		}
		else if (Utl.GreaterThanOrEqualTo(MaxMoveRange, 1f) && !HasAbilityTrait("terminal") && status != null)
		{
			Status.UnapplyStatus(status);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Converts a fraction of maximum AP into points. For example, 0.25 of a 16 AP maximum is 4.
	/// </summary>
	public float CalcActionPointCost(float fractActionPointCost)
	{
		return fractActionPointCost * (float)CharacterStats.ActionPoints.Max;
	}

	/// <summary>
	/// Returns the cheapest fraction among all cost modifications that qualify for the ability,
	/// never more than the base. With base 0.5 and qualifying results of 0.25 and 0.75, it returns
	/// 0.25.
	/// </summary>
	public float CalcFractActionPointCost(float baseFract, TacticalAbility ability)
	{
		if (!_abilityCostModifications.Any())
		{
			return baseFract;
		}
		float cheapestFract = baseFract;
		foreach (TacticalAbilityCostModification abilityCostModification in _abilityCostModifications)
		{
			if (abilityCostModification.AbilityQualifies(ability))
			{
				float actionPointsModValue = abilityCostModification.GetActionPointsModValue(baseFract, 0f);
				cheapestFract = Mathf.Min(cheapestFract, actionPointsModValue);
			}
		}
		return cheapestFract;
	}

	/// <summary>
	/// Item events from both the inventory and the equipment component go to the same handlers, so
	/// carry weight counts items in either place.
	/// </summary>
	public override void Initialize()
	{
		base.Initialize();
		BodyState = GetComponent<CharacterBodyState>();
		Inventory.OnItemAddedToInventoryEvent += ItemAdded;
		Inventory.OnItemRemovedFromInventoryEvent += ItemRemoved;
		Equipments = GetComponent<EquipmentComponent>();
		Equipments.OnItemAddedToInventoryEvent += ItemAdded;
		Equipments.OnItemRemovedFromInventoryEvent += ItemRemoved;
		// The notifications component is added only when the prefab does not already have one.
		if ((Object)GetComponent<TacticalActorNotificationsComp>() == (Object)null)
		{
			base.gameObject.AddComponent<TacticalActorNotificationsComp>();
		}
	}

	/// <summary>
	/// Non-tactical items are ignored. Tactical items add their weight modification, then
	/// encumbrance, the level's situation cache and the level's item bookkeeping are refreshed in
	/// that order.
	/// </summary>
	private void ItemAdded(Item item)
	{
		if (item is TacticalItem tacticalItem)
		{
			CharacterStats.CarryWeight.AddStatModification(tacticalItem.WeightCarryWeightModification);
			CalculateEncumberanceFactor();
			TacticalLevel.SituationCache.Invalidate();
			TacticalLevel.ActorItemAdded(tacticalItem, this);
		}
	}

	private void ItemRemoved(Item item)
	{
		if (item is TacticalItem tacticalItem)
		{
			CharacterStats.CarryWeight.RemoveStatModification(tacticalItem.WeightCarryWeightModification);
			CalculateEncumberanceFactor();
			TacticalLevel.SituationCache.Invalidate();
			TacticalLevel.ActorItemRemoved(tacticalItem, this);
		}
	}

	/// <summary>
	/// Below the carry maximum, movement costs the normal amount (factor 1). At or above it, the
	/// factor is max divided by current: a maximum of 20 while carrying 25 gives 0.8, which scales
	/// MaxMoveRange down.
	/// </summary>
	private void CalculateEncumberanceFactor()
	{
		if ((float)CharacterStats.CarryWeight < (float)CharacterStats.CarryWeight.Max)
		{
			TacticalNav.DistanceToAPFactor = 1f;
			return;
		}
		TacticalNav.DistanceToAPFactor = (float)CharacterStats.CarryWeight.Max / (float)CharacterStats.CarryWeight;
	}

	/// <summary>
	/// Base strength, will and speed are set and the bounds recomputed before the base class
	/// restores the saved stat values. Slots whose restored health is zero (within 1e-5) are then
	/// disabled.
	/// </summary>
	protected override void ProcessInstanceDataStats(ActorInstanceData instanceData)
	{
		TacActorInstanceData tacActorInstanceData = (TacActorInstanceData)instanceData;
		CharacterStats.SetBaseCharacterStatsBaseValues(tacActorInstanceData.BaseStrength, tacActorInstanceData.BaseWill, tacActorInstanceData.BaseSpeed);
		UpdateStats();
		base.ProcessInstanceDataStats(instanceData);
		foreach (ItemSlot healthSlot in BodyState.GetHealthSlots())
		{
			if (Utl.Equals((float)healthSlot.GetHealth(), 0f, 1E-05f))
			{
				healthSlot.SetToDisabled();
			}
		}
	}

	public override void ProcessInstanceData(ActorInstanceData instanceData)
	{
		// Order matters here: destroyed body items are removed first, then equipment is restored,
		// then body parts are matched by def in the addon tree and get their saved data and tags.
		TacActorInstanceData tacActorInstanceData = (TacActorInstanceData)instanceData;
		if (tacActorInstanceData.DestroyedSubaddons != null)
		{
			BodyState.DisconnectedRecords = tacActorInstanceData.DestroyedSubaddons;
			// Each recorded destroyed item is detached from its main addon if needed and
			// destroyed, so a reloaded actor keeps its lost parts.
			foreach (CharacterBodyState.BodyItemData destroyedSubaddon in tacActorInstanceData.DestroyedSubaddons)
			{
				TacticalItem item = BodyState.GetItem(destroyedSubaddon.slotName, destroyedSubaddon.itemDef);
				if (item != null)
				{
					if (item.MainAddon != null)
					{
						item.ForceDisconnectFromMainAddon();
					}
					item.Destroy();
				}
			}
		}
		RestoreItems(Equipments, tacActorInstanceData.EquipmentItems);
		RestoreItems(Equipments, tacActorInstanceData.MountedEquipmentItems);
		if (tacActorInstanceData.BodypartItems != null)
		{
			foreach (ItemData bodypartItem in tacActorInstanceData.BodypartItems)
			{
				TacticalItem bodypart = (TacticalItem)AddonsManager?.RootAddon?.FirstOrDefault((Addon a) => (Object)a.AddonDef == (Object)bodypartItem.ItemDef);
				bodypart.CommonItemData.LoadFromData(bodypartItem);
				if (bodypartItem.OwnTags != null)
				{
					// Tags are merged with an error raised on conflicting exclusive tags rather
					// than silently overwriting them.
					bodypart.OwnTags.MergeRange(bodypartItem.OwnTags, GameTagAddMode.ErrorOnExistingExclusive);
				}
			}
		}
		base.ProcessInstanceData(instanceData);
		if (tacActorInstanceData.AIActorData != null)
		{
			AIActor.SetAIActorData(tacActorInstanceData.AIActorData);
		}
		// When the save was made during this faction's turn, the DoNotResetThisTurn marker keeps
		// the next RestartAbilities from wiping the restored traits and action points.
		if (tacActorInstanceData.AbilityTraits != null)
		{
			SetAbilityTraits(tacActorInstanceData.AbilityTraits);
			if (TacticalFaction == TacticalLevel.CurrentFaction)
			{
				AbilityTraits.Add("DoNotResetThisTurn");
			}
		}
		if (tacActorInstanceData.AdditionalAbilities != null)
		{
			foreach (TacticalAbilityDef additionalAbility in tacActorInstanceData.AdditionalAbilities)
			{
				AddAbility(additionalAbility, this);
			}
		}
		// Level progression is only taken over when it is present and reports itself as valid; it
		// is then relinked to its experience data.
		if (tacActorInstanceData.LevelProgression?.IsValid ?? false)
		{
			LevelProgression = tacActorInstanceData.LevelProgression;
			LevelProgression.SetExperienceReference();
		}
	}

	/// <summary>
	/// Writes the state that ProcessInstanceData reads back: AI alert data, traits, destroyed body
	/// items, equipment split into unmounted and mounted, standalone body parts, level progression,
	/// the pose for dead actors, and the integer base stats.
	/// </summary>
	protected override void RecordInstanceData(ActorInstanceData instData)
	{
		base.RecordInstanceData(instData);
		TacActorInstanceData tacActorInstanceData = (TacActorInstanceData)instData;
		tacActorInstanceData.AIActorData = new AIActorData
		{
			InitialAlertRadius = AIActor.InitialAlertRadius,
			AlertRadiusBonus = AIActor.AlertRadiusBonus,
			IsAlerted = AIActor.IsAlerted,
			JustAlerted = AIActor.JustAlerted
		};
		tacActorInstanceData.AbilityTraits = AbilityTraits;
		tacActorInstanceData.DestroyedSubaddons = BodyState.DisconnectedRecords;
		// The set collects unmounted root equipment plus non-equipment tactical items, so an item
		// found by both queries is recorded only once.
		HashSet<TacticalItem> hashSet = new HashSet<TacticalItem>();
		hashSet.AddRange(from eq in Equipments.Equipments
			where eq.MainAddon == null
			where !eq.IsMountedToBody
			select eq);
		hashSet.AddRange(from i in Equipments.Items.OfType<TacticalItem>()
			where !(i is Equipment)
			select i);
		tacActorInstanceData.EquipmentItems = RecordItems(hashSet);
		tacActorInstanceData.MountedEquipmentItems = RecordItems(Equipments.Equipments.Where((Equipment e) => e.MainAddon == null && e.IsMountedToBody));
		GameTagDef standaloneTag = GameUtl.GameComponent<SharedData>().SharedGameTags.StandaloneTag;
		// Only body parts tagged as standalone are saved as separate items.
		tacActorInstanceData.BodypartItems = RecordItems(from item in BodyState.GetAllBodyparts().Select((BodyPartAspect asp) => asp.OwnerItem)
			where item.GameTags.Contains(standaloneTag)
			select item);
		tacActorInstanceData.LevelProgression = LevelProgression;
		// A dead actor's pose is recorded for restoring the body; transforms whose names start
		// with "#" are excluded from it.
		if (IsDead)
		{
			Transform rigRoot = BodyState.CharacterAddonsManager.RigRoot;
			tacActorInstanceData.ModelPose = PoseTransform.Record(rigRoot, (Transform t) => !t.name.StartsWith("#", StringComparison.OrdinalIgnoreCase));
		}
		tacActorInstanceData.BaseStrength = CharacterStats.Endurance.Value.BaseValueInt;
		tacActorInstanceData.BaseSpeed = CharacterStats.Speed.Value.BaseValueInt;
		tacActorInstanceData.BaseWill = CharacterStats.Willpower.Value.BaseValueInt;
	}

	public IUnitResultData GenerateUnitResultData()
	{
		return ((IUnitResultHolder)SerializationData).GenerateUnitResultData();
	}

	/// <summary>
	/// Runs before OnEnterPlay. It gives every actor the stand-by ability, wires animation
	/// overrides and actions, subscribes to body-part health, marks the hand count stale and
	/// subscribes to level and equipment events.
	/// </summary>
	protected override void PrepareEnterPlay()
	{
		base.PrepareEnterPlay();
		AddAbility(CommonHelpers.GetSharedGameTags().StandByAbility, this);
		AnimatorOverrides = AnimatorClipOverrides.CreateAnimatorClipOverrides(Animator);
		ActorAnimActions = GetComponent<TacActorAnimActions>();
		ActorAnimActions.Setup(AnimatorOverrides, this);
		SetupBodyParts();
		SetUsableHandsDirty();
		SubscribeEvents();
	}

	/// <summary>
	/// On the first entry into play, will points start full. Later entries keep the stored value.
	/// </summary>
	protected override void OnEnterPlay()
	{
		base.OnEnterPlay();
		if (!HasEnteredPlay)
		{
			CharacterStats.WillPoints.SetToMax();
		}
		ValidateActor();
		InitIK();
		ApplyInitialEffects();
		SyncTimeScale();
		Timing.EffectiveScaleChangedEvent += OnTimingScaleChanged;
		// Junk locations are refreshed on both the real addons and the target dummy's copies.
		AddonsManager.RootAddon.ForEach(delegate(Addon a)
		{
			a.RefreshJunkLocation();
		});
		TargetDummy.AddonsManager.RootAddon.ForEach(delegate(Addon a)
		{
			a.RefreshJunkLocation();
		});
		IdleAbility.InitCallbacks();
		if (IsDead)
		{
			Animator.enabled = false;
		}
		else
		{
			Animator.Rebind();
		}
		// The enter-play ability is attempted once for living actors with no executing ability.
		// Without floor support it is marked as played without running. If activation fails, the
		// actor idles instead and the flag stays unset, so a later entry tries again.
		if (!HasExecutingAbility() && !IsDead)
		{
			EnterPlayAbility ability = GetAbility<EnterPlayAbility>();
			if (ability != null && !_enterPlayAbilityPlayed)
			{
				if (!TacticalPerception.HasFloorSupportAt(Pos) || ability.TryActivate())
				{
					_enterPlayAbilityPlayed = true;
				}
				else
				{
					IdleAbility.Activate(new IdleAbility.Params
					{
						Instant = true,
						StartIdleAnimOnRandomTime = true
					});
				}
			}
			else
			{
				IdleAbility.Activate(new IdleAbility.Params
				{
					Instant = true,
					StartIdleAnimOnRandomTime = true
				});
			}
		}
		// Stat and status handlers are subscribed only now, after the initial will point and stat
		// setup above, so that setup does not fire them.
		Status.OnStatusApplied += OnStatusesChanged;
		Status.OnStatusUnapplied += OnStatusesChanged;
		CharacterStats.ActionPoints.StatChangeEvent += OnActionPointsChanged;
		CharacterStats.Willpower.StatChangeEvent += OnWillpowerChanged;
		CharacterStats.Speed.StatChangeEvent += OnSpeedChanged;
		CharacterStats.WillPoints.StatChangeEvent += OnWillPointsChange;
		// With nothing selected, running the selection handler once still clears ability equipment
		// overrides and refreshes animations for the empty hands.
		if (Equipments.SelectedEquipment == null)
		{
			OnSelectedEquipmentChanged(null);
		}
		AlignToSurface();
	}

	/// <summary>
	/// Mirrors OnEnterPlay. UnsubscribeEvents is skipped for dead actors because Die already called
	/// it.
	/// </summary>
	public override void OnExitPlay()
	{
		InPlay = false;
		GetComponent<ActionComponent>().CancelAllActions();
		Timing.EffectiveScaleChangedEvent -= OnTimingScaleChanged;
		if (!IsDead)
		{
			UnsubscribeEvents();
		}
		Status.OnStatusApplied -= OnStatusesChanged;
		Status.OnStatusUnapplied -= OnStatusesChanged;
		CharacterStats.ActionPoints.StatChangeEvent -= OnActionPointsChanged;
		CharacterStats.Willpower.StatChangeEvent -= OnWillpowerChanged;
		CharacterStats.Speed.StatChangeEvent -= OnSpeedChanged;
		CharacterStats.WillPoints.StatChangeEvent -= OnWillPointsChange;
		base.OnExitPlay();
	}

	protected override void SetupInitialItems()
	{
		base.SetupInitialItems();
		BodyState.SetupBodyState();
	}

	public ShootAbility GetDefaultShootAbility(object source)
	{
		return GetAbilities<ShootAbility>().FirstOrDefault((ShootAbility ab) => ab.IsDefault && ab.Source == source);
	}

	/// <summary>
	/// Melee weapons prefer the bash ability sourced from that weapon. Otherwise, or if there is
	/// none, the weapon's default shoot ability is used. A null weapon gives null.
	/// </summary>
	public TacticalAbility GetDefaultAttackAbility(Weapon weapon)
	{
		if (weapon == null)
		{
			return null;
		}
		TacticalAbility tacticalAbility = null;
		if (weapon.GetDamagePayload().DamageDeliveryType == DamageDeliveryType.Melee)
		{
			tacticalAbility = GetAbilities<BashAbility>().FirstOrDefault((BashAbility ab) => ab.Source == weapon);
		}
		if (tacticalAbility == null)
		{
			tacticalAbility = GetDefaultShootAbility(weapon);
		}
		return tacticalAbility;
	}

	public TacticalAbility GetDefaultAttackAbilityForSelectedWeapon()
	{
		return GetDefaultAttackAbility(Equipments.SelectedWeapon);
	}

	/// <summary>
	/// Returns 0 when the equipment's ability is disabled, not counting the no-valid-targets and
	/// not-selected states. Otherwise it is the move factor times the AP left after using the
	/// equipment: 10 AP minus 4 at factor 1 gives 6. Without a move ability the factor is 1.
	/// </summary>
	public override float GetMaxMoveAndActRange(Equipment equipment, IMoveAbility moveAbility = null)
	{
		TacticalAbility ability = GetAbility<TacticalAbility>(equipment);
		if (ability != null && !ability.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsAndEquipmentNotSelected))
		{
			return 0f;
		}
		moveAbility = moveAbility ?? GetAbility<MoveAbility>();
		return (moveAbility?.DistanceToAPFactor ?? 1f) * ((float)CharacterStats.ActionPoints - Equipments.GetAPToUseEquipment(equipment));
	}

	public override float GetMaxMoveAndActRange(TacticalAbility ability, IMoveAbility moveAbility = null)
	{
		// A negative cost means the ability's cost comes from its source equipment, so the
		// equipment overload is used instead.
		if (ability.TacticalAbilityDef.ActionPointCost < 0f)
		{
			Equipment ownerItem = Equipments.Equipments.FirstOrDefault((Equipment eq) => ability.Source == eq);
			return GetMaxMoveAndActRange(ownerItem);
		}
		moveAbility = moveAbility ?? GetAbility<MoveAbility>();
		if (!ability.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter))
		{
			return 0f;
		}
		// Cost is a fraction of maximum points here, e.g. 12 AP max with cost 0.5 reserves 6 AP;
		// what remains is multiplied by the move factor.
		return moveAbility.DistanceToAPFactor * ((float)CharacterStats.ActionPoints - CalcActionPointCost(ability.TacticalAbilityDef.ActionPointCost));
	}

	/// <summary>
	/// Besides hooking future attach and detach events, the handler is run on every addon already
	/// attached, so existing slots and equipment get their health handlers too.
	/// </summary>
	private void SetupBodyParts()
	{
		if (!((Object)BodyState == (Object)null))
		{
			BodyState.CharacterAddonsManager.AddonAttached += OnAddonAttached;
			BodyState.CharacterAddonsManager.AddonDetached += OnAddonDetached;
			{
				foreach (Addon rootAddon in AddonsManager.RootAddon)
				{
					OnAddonAttached(rootAddon);
				}
				return;
			}
		}
	}

	/// <summary>
	/// A FreezeAspectStatsStatus decides per aspect; without one, aspect stats always change.
	/// </summary>
	public bool ShouldChangeAspectStats(TacticalItemAspectBase aspect)
	{
		FreezeAspectStatsStatus status = Status.GetStatus<FreezeAspectStatsStatus>();
		if (status != null)
		{
			return status.ShouldChangeStats(aspect);
		}
		return true;
	}

	/// <summary>
	/// Recomputes the composite bounds (health, carry weight, will points) from the def multipliers
	/// and the current overcharge capacity. Stat handlers call it after anything those bounds
	/// depend on changes.
	/// </summary>
	public override void UpdateStats()
	{
		CharacterStats.SetCompositePointStatsBounds(TacticalActorDef.EnduranceToHealthMultiplier, TacticalActorDef.Toughness, TacticalActorDef.EnduranceToCarryWeightMultiplier, WillpowerOverchargedCapacity);
	}

	/// <summary>
	/// Handles health changes of the zero-valued change type on slot-handled body slots.
	/// </summary>
	private void OnSlotHealthChange(BaseStat stat, StatChangeType change, float prevValue, float unclampedValue)
	{
		ItemSlot itemSlot = (ItemSlot)stat.Owner;
		if (change != 0)
		{
			return;
		}
		if (InPlay)
		{
			// A slot whose enabled state no longer matches whether it had health just crossed
			// zero. A slot that became disabled gets the zero-health status tagged with its slot
			// name, and a hand-providing slot marks the hand count stale.
			bool hadHealth = prevValue > 1E-05f;
			if (itemSlot.Enabled != hadHealth)
			{
				if (!itemSlot.Enabled && (Object)TacticalActorDef.ZeroBodyPartHealthStatus != (Object)null)
				{
					Status.ApplyStatus(TacticalActorDef.ZeroBodyPartHealthStatus, null, itemSlot.GetSlotName());
				}
				if (itemSlot.ItemSlotDef.ProvidesHand && itemSlot.DamageHandler == DamageHandler.Slot)
				{
					SetUsableHandsDirty();
				}
			}
		}
		UpdateStats();
	}

	/// <summary>
	/// Owner was set to the equipment in OnAddonAttached. The notification shows the lost amount,
	/// previous minus current.
	/// </summary>
	private void OnEquipmentHealthChange(BaseStat stat, StatChangeType change, float prevValue, float unclampedValue)
	{
		if (InPlay)
		{
			Equipment equipment = (Equipment)stat.Owner;
			if (change == StatChangeType.Value && equipment != null)
			{
				TacticalActorView.ShowNotification("EquipmentDamaged", equipment, prevValue - (float)stat, false);
			}
		}
	}

	protected override void ResetStatValues()
	{
		base.ResetStatValues();
		// Action points start at their minimum; StartTurn fills them through RestartAbilities.
		CharacterStats.ActionPoints.SetToMin();
		CharacterStats.WillPoints.SetToMax();
		// Endurance's and Willpower's maxima are the full values their body parts give at the
		// start, as the squad panel, the status screen and the devour effect read them (max
		// health = Endurance.Max x multiplier).
		CharacterStats.Endurance.SetMax(CharacterStats.Endurance, false);
		CharacterStats.Willpower.SetMax(CharacterStats.Willpower, false);
	}

	/// <summary>
	/// Each modification is copied with the given source. Its tag is added to the actor, and its
	/// stat modification takes effect at once only if the selected equipment carries that tag.
	/// </summary>
	public void AddItemTagModifications(IEnumerable<EquipmentItemTagStatModification> itemTagMods, object source)
	{
		foreach (EquipmentItemTagStatModification tagMod in itemTagMods.Select((EquipmentItemTagStatModification t) => new EquipmentItemTagStatModification(t, source)))
		{
			ItemTagModifications.Add(tagMod);
			GameTags.Merge(tagMod.ItemTag);
			if (Equipments.SelectedEquipment != null && Equipments.SelectedEquipment.GameTags.Contains(tagMod.ItemTag))
			{
				Status.AddStatModification(tagMod.GetStatModification());
			}
		}
	}

	/// <summary>
	/// Each input is copied again with the source and removed from the list by equality. The tag is
	/// dropped only when no remaining modification uses it. The stat modification is removed when
	/// nothing is selected or when the selection carries the tag.
	/// </summary>
	public void RemoveItemTagModifications(IEnumerable<EquipmentItemTagStatModification> itemTagMods, object source)
	{
		foreach (EquipmentItemTagStatModification tagMod in itemTagMods.Select((EquipmentItemTagStatModification t) => new EquipmentItemTagStatModification(t, source)))
		{
			ItemTagModifications.Remove(tagMod);
			if (ItemTagModifications.All((EquipmentItemTagStatModification q) => q.ItemTag != tagMod.ItemTag))
			{
				GameTags.Remove(tagMod.ItemTag);
			}
			if (Equipments.SelectedEquipment == null || (Equipments.SelectedEquipment != null && Equipments.SelectedEquipment.GameTags.Contains(tagMod.ItemTag)))
			{
				Status.RemoveStatModification(tagMod.GetStatModification());
			}
		}
	}

	public void AddAbilityCostModification(TacticalAbilityCostModification costMod)
	{
		_abilityCostModifications.Add(costMod);
	}

	public void RemoveAbilityCostModification(TacticalAbilityCostModification costMod)
	{
		_abilityCostModifications.Remove(costMod);
	}

	public void AddDamageKeywordPair(DamageKeywordPair keywordPair)
	{
		_bonusDamageKeywords.Add(keywordPair);
	}

	public void RemoveDamageKeywordPair(DamageKeywordPair keywordPair)
	{
		_bonusDamageKeywords.Remove(keywordPair);
	}

	/// <summary>
	/// Returns a new list, so callers can change it without affecting the actor's bonus keywords.
	/// </summary>
	public List<DamageKeywordPair> GenerateBonusDamageKeywordsList()
	{
		return _bonusDamageKeywords.ToList();
	}

	/// <summary>
	/// Returns false when no bleed effect is defined; otherwise it reports whether every visible
	/// body part has the bleed socket.
	/// </summary>
	private bool ValidateBodyParts()
	{
		if (!((Object)BodyState.CharacterAddonsManagerDef.BleedParticleEffectDef != (Object)null))
		{
			return false;
		}
		return CheckBleed(BodyState.CharacterAddonsManagerDef.BleedParticleEffectDef.AttachmentSocketName);
	}

	/// <summary>
	/// Logs every visible body part that lacks the named transform and returns false if any did.
	/// </summary>
	private bool CheckBleed(string bleedName)
	{
		bool result = true;
		foreach (BodyPartAspect visibleBodypart in BodyState.GetVisibleBodyparts())
		{
			if (!visibleBodypart.OwnerItem.FindTransform(bleedName))
			{
				Debug.LogError(string.Format("Body part {0} does not have bleed point {1} for actor {2}.", visibleBodypart, bleedName, base.name), visibleBodypart.OwnerItem.VisualRoot);
				result = false;
			}
		}
		return result;
	}

	/// <summary>
	/// CharacterStats is created here on the status component's stat repository. Most members
	/// dereference it, so it exists only after this step.
	/// </summary>
	protected override void SetupStats()
	{
		this.RegisterStats(Status);
		CharacterStats = new CharacterStats(this, Status.StatsRepo);
		CharacterStats.InitStats(TacticalActorDef, TacticalPerception.PerceptionComponentDef);
		base.SetupStats();
	}

	/// <summary>
	/// These level, equipment and map subscriptions are removed by UnsubscribeEvents, which runs
	/// either on death or on exit from play, but not both.
	/// </summary>
	private void SubscribeEvents()
	{
		TacticalLevel.ActorDeathEvent += OnAnotherActorDeath;
		TacticalLevel.ActorFinishedMovingEvent += OnFinishedMovingActor;
		Equipments.EquipmentChangedEvent += OnSelectedEquipmentChanged;
		Map.OnMapUpdated += OnMapUpdated;
	}

	private void UnsubscribeEvents()
	{
		TacticalLevel.ActorDeathEvent -= OnAnotherActorDeath;
		TacticalLevel.ActorFinishedMovingEvent -= OnFinishedMovingActor;
		Equipments.EquipmentChangedEvent -= OnSelectedEquipmentChanged;
		Map.OnMapUpdated -= OnMapUpdated;
		// Eventful abilities are also told to drop their own subscriptions.
		foreach (IEventfulAbility eventfulAbility in GetAbilities<TacticalAbility>().OfType<IEventfulAbility>())
		{
			eventfulAbility.UnsubscribeEvents();
		}
	}

	/// <summary>
	/// Only logs problems: a missing class tag, and health slots that share a name, listed quoted
	/// and comma-separated.
	/// </summary>
	private void ValidateActor()
	{
		if (!GameTags.FindTagsOfType<ClassTagDef>().Any())
		{
			Debug.LogError("Actor " + base.name + " does not have any class tag.", this);
		}
		if (BodyState.GetHealthSlots().GroupBy((ItemSlot s) => s.GetSlotName()).Any((IGrouping<string, ItemSlot> g) => g.Count() > 1))
		{
			string duplicateNames = string.Join(",", from g in BodyState.GetHealthSlots().GroupBy((ItemSlot s) => s.GetSlotName()).Where((IGrouping<string, ItemSlot> g) => g.Count() > 1)
				select "\"" + g.Key + "\"");
			Debug.LogError($"\"{this}\" has health slots that have duplicating names: {duplicateNames}", this);
		}
	}

	/// <summary>
	/// Order: reset traits and AP, refresh the idle of this actor and of any vehicle it is mounted
	/// on (except an exit zone), run the other turn-based components, then re-check stand-by and
	/// apply mist effects.
	/// </summary>
	public void StartTurn()
	{
		SetDebugInfoState("StartTurn()");
		RestartAbilities();
		TacticalActorBase vehicleActorBase = Status?.GetStatus<MountedStatus>()?.VehicleActorBase;
		if ((Object)vehicleActorBase != (Object)null && !(vehicleActorBase is TacticalExitZone))
		{
			vehicleActorBase.GetAbility<IdleAbility>().ForceRefresh();
		}
		IdleAbility.ForceRefresh();
		foreach (ITurnBased turnBased in GetComponents<ITurnBased>())
		{
			// This actor is itself one of its ITurnBased components, so it is skipped to avoid
			// calling StartTurn recursively.
			if (turnBased != this)
			{
				turnBased.StartTurn();
			}
		}
		TrySetStandBy(true);
		ApplyMistEffects();
	}

	public void EndTurn()
	{
		// Iterates a snapshot, so abilities added or removed during EndTurn calls do not disturb
		// the loop.
		foreach (TacticalAbility ability in GetAbilities<TacticalAbility>().ToList())
		{
			ability.EndTurn();
		}
		foreach (ITurnBased turnBased in GetComponents<ITurnBased>())
		{
			if (turnBased != this)
			{
				turnBased.EndTurn();
			}
		}
	}

	/// <summary>
	/// Normally the traits become just "start" and AP is refilled. If the DoNotResetThisTurn marker
	/// is present, the marker alone is removed and everything else stays as restored. Every ability
	/// then gets StartTurn either way.
	/// </summary>
	public void RestartAbilities()
	{
		if (!AbilityTraits.Contains("DoNotResetThisTurn"))
		{
			SetAbilityTraits(Global.Enumerate("start"));
			CharacterStats.ActionPoints.SetToMax();
		}
		else
		{
			AbilityTraits.Remove("DoNotResetThisTurn");
		}
		foreach (TacticalAbility ability in GetAbilities<TacticalAbility>().ToList())
		{
			ability.StartTurn();
		}
	}

	/// <summary>
	/// The def's statuses are applied only if not already present, then every ApplyStatusAbility
	/// marked to apply on adding applies its status if missing.
	/// </summary>
	private void ApplyInitialEffects()
	{
		foreach (StatusDef statusEffect in TacticalActorDef.StatusEffects)
		{
			Status.ApplyStatusIfUnique(statusEffect, TacticalActorDef);
		}
		foreach (ApplyStatusAbility ability in from a in GetAbilities<ApplyStatusAbility>()
			where a.ShouldApplyOnAdding
			select a)
		{
			ability.ApplyStatusIfNotApplied(this);
		}
	}

	/// <summary>
	/// Only runs while touching mist, and immunity tags cancel all effects. Positive and negative
	/// tags are checked separately, so an actor with both gains and then loses will points. A loss
	/// of 2 with a resistance multiplier of 0.5 costs 1.
	/// </summary>
	private void ApplyMistEffects()
	{
		if (!TacticalPerception.IsTouchingVoxel(TacticalVoxelType.Mist))
		{
			return;
		}
		TacticalVoxelMatrixDataDef voxelMatrixData = TacticalLevel.VoxelMatrix.VoxelMatrixData;
		if (voxelMatrixData.MistImmunityTags.Any((GameTagDef t) => GameTags.Contains(t)))
		{
			return;
		}
		if (voxelMatrixData.MistPositivelyAffectedTags.Any((GameTagDef t) => GameTags.Contains(t)))
		{
			CharacterStats.WillPoints.Add(voxelMatrixData.MistRecoverWillPointsValue);
		}
		if (voxelMatrixData.MistNegativelyAffectedTags.Any((GameTagDef t) => GameTags.Contains(t)))
		{
			float willPointsLoss = voxelMatrixData.MistReduceWillPointsValue;
			if (HasStatus(voxelMatrixData.MistEffectsResistanceDef))
			{
				willPointsLoss *= voxelMatrixData.MistEffectsResistanceDef.Multiplier;
			}
			CharacterStats.WillPoints.Subtract(willPointsLoss);
		}
	}

	public void SetAbilityTraits(IEnumerable<string> traits)
	{
		AbilityTraits.Clear();
		AbilityTraits.AddRange(traits);
	}

	/// <summary>
	/// Trait checks ignore case; needAll chooses between requiring all traits and requiring any of
	/// them.
	/// </summary>
	public bool HasAbilityTraits(ICollection<string> traits, bool needAll = false)
	{
		return AbilityTraits.ContainsSubset(traits, needAll, StringComparer.OrdinalIgnoreCase);
	}

	public bool HasAbilityTrait(string traits)
	{
		return AbilityTraits.Contains(traits, StringComparer.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Proficiency means the actor's tags contain all of the equipment's own tags; null means the
	/// selected equipment.
	/// </summary>
	public bool IsProficientWithEquipment(Equipment equipment)
	{
		if (equipment == null)
		{
			return GameTags.ContainsSubset(Equipments.SelectedEquipment.OwnTags);
		}
		return GameTags.ContainsSubset(equipment.OwnTags);
	}

	/// <summary>
	/// True if any executing ability or any tactical status asks the view to wait.
	/// </summary>
	public bool ShouldViewWaitForMe()
	{
		foreach (TacticalAbility executingAbility in ExecutingAbilities)
		{
			if (executingAbility.ShouldForceViewInWaitingState)
			{
				return true;
			}
		}
		foreach (Status status in Status.Statuses)
		{
			if ((status as TacStatus)?.ShouldForceViewInWaitingState ?? false)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A newly enqueued ability stops the idle ability.
	/// </summary>
	public override void OnAbilityEnqueued(TacticalAbility ability)
	{
		base.OnAbilityEnqueued(ability);
		IdleAbility.RequestStop();
	}

	/// <summary>
	/// The idle ability finishing is ignored, since the handler itself restarts idle.
	/// </summary>
	public void OnAbilityExecuteFinished(TacticalAbility ability, object parameter)
	{
		if (ability == IdleAbility)
		{
			return;
		}
		if (IsActive)
		{
			ShootAbility shootAbility = ability as ShootAbility;
			// Set for a player-controlled shot from a weapon when the position target check fails
			// and the ability is enabled. In that case the idle pose faces a regular-attack target
			// that is an actor or a structural target.
			bool facesShotTarget = IsControlledByPlayer && shootAbility != null && shootAbility.Weapon != null && !shootAbility.CheckTargets(TargetResult.Position) && shootAbility.GetDisabledState() == AbilityDisabledState.NotDisabled;
			IdleAbility.Params @params = new IdleAbility.Params();
			if (facesShotTarget)
			{
				TacticalAbilityTarget target = (TacticalAbilityTarget)parameter;
				if ((target.Actor is TacticalActor || target.Actor is StructuralTarget) && target.AttackType == AttackType.Regular)
				{
					@params.CoverPose = TacticalPerception.GetBestFaceActorPoseAt(Pos, target, shootAbility.Weapon);
				}
			}
			Contribution.AddForAbilityUse(ability);
			IdleAbility.Activate(@params);
		}
		// Stand-by is re-checked after every non-idle ability, because abilities spend action
		// points.
		TrySetStandBy(true);
		this.AbilityExecutedEvent?.Invoke(ability);
	}

	public void OnFinishedMovingActor(TacticalActor actor)
	{
	}

	/// <summary>
	/// Toggling aim IK off and then on forces the solver to rebind to the new equipment's aim
	/// transform, because AimEnable does nothing when the requested state equals the current one.
	/// </summary>
	private void OnSelectedEquipmentChanged(Equipment selectedEquipment)
	{
		if (selectedEquipment != null)
		{
			AimEnable(enable: false);
			AimEnable(enable: true);
			selectedEquipment.RefreshTags();
		}
		foreach (TacticalAbility abilitiesFiltered in GetAbilitiesFiltered<TacticalAbility>())
		{
			abilitiesFiltered.ClearAbilityOverrideEquipment();
		}
		// Reapplies the stored shader so it reaches the newly selected equipment's renderers.
		SetSpecialShader(_specialShader);
		// Hand animations are refreshed only once navigation has finished, using the coroutine
		// below.
		Timing.Start(RefreshAnimActionsAfterNavEnd());
	}

	public void RefreshAnimations()
	{
		ActorAnimActions.SetActiveNumberOfHands(Equipments.SelectedEquipment);
	}

	/// <summary>
	/// Waits frame by frame while the actor navigates, then refreshes the hand animations once.
	/// </summary>
	private IEnumerator<NextUpdate> RefreshAnimActionsAfterNavEnd()
	{
		while (TacticalNav.IsNavigating)
		{
			yield return NextUpdate.NextFrame;
		}
		RefreshAnimations();
	}

	public void DangerouslySetAnimatorStateToNullNavParams()
	{
		PathProcessorUtils.SetNullNavParams(Animator);
	}

	/// <summary>
	/// Collects the class tags of every class proficiency ability the actor has.
	/// </summary>
	private GameTagsList GetSpecializationTags()
	{
		GameTagsList gameTagsList = new GameTagsList();
		foreach (ClassProficiencyAbility ability in GetAbilities<ClassProficiencyAbility>())
		{
			gameTagsList.AddRange(ability.ClassProficiencyAbilityDef.ClassTags);
		}
		return gameTagsList;
	}

	public override Transform GetAimPoint()
	{
		return ((ItemSlot)AddonsManager.RootAddon.FindAddonSlot(TacticalPerception.TacticalPerceptionDef.DefaultAimSlot)).GetAimPoint();
	}

	/// <summary>
	/// Yields aim points only for health slots that have something attached.
	/// </summary>
	public override IEnumerable<Transform> GetAimPoints()
	{
		foreach (ItemSlot healthSlot in BodyState.GetHealthSlots())
		{
			if (healthSlot.HasAttachedAddons)
			{
				yield return healthSlot.GetAimPoint();
			}
		}
	}

	protected override bool OnlyReceiveFullHealthDamage()
	{
		return false;
	}

	/// <summary>
	/// After the base accepts the damage, it is logged in the ability report, every faction's known
	/// counter for this actor is raised as located, and the hurt reaction runs.
	/// </summary>
	protected override bool ApplyDamageInternal(DamageResult damageResult)
	{
		if (!base.ApplyDamageInternal(damageResult))
		{
			return false;
		}
		TacticalLevel.TacticalAbilityReports.GetCreateAbilityReport(this).ActorTracker.ApplyDamage(damageResult);
		TacticalFactionVision.IncrementKnownCounterToAll(this, KnownState.Located, 1);
		TriggerHurt(damageResult);
		return true;
	}

	/// <summary>
	/// Only the zero-valued change type is handled. The notification shows nonzero changes unless
	/// the previous value was negative.
	/// </summary>
	private void OnWillPointsChange(BaseStat stat, StatChangeType change, float prevValue, float unclampedValue)
	{
		if (change != 0)
		{
			return;
		}
		float willPointsDelta = stat - prevValue;
		if (!willPointsDelta.IsZero() && !prevValue.LesserThan(0f))
		{
			TacticalActorView.ShowNotification("Willpower", willPointsDelta);
		}
		// Below zero, will points are clamped to 0 without raising the change event again, and the
		// def's below-zero status is applied. For example, 2 points minus 5 gives an unclamped -3,
		// stored as 0.
		if (unclampedValue < -1E-05f)
		{
			CharacterStats.WillPoints.Set(0f, triggerStatChangeEvent: false);
			if ((Object)TacticalActorDef.BelowZeroWillPointsStatus != (Object)null)
			{
				Status.ApplyStatus(TacticalActorDef.BelowZeroWillPointsStatus, this);
			}
		}
	}

	/// <summary>
	/// Skipped for dead actors and when an enabled hurt reaction ability is set to trigger on
	/// damage.
	/// </summary>
	internal virtual void TriggerHurt(DamageResult damageResult)
	{
		TacticalHurtReactionAbility ability = GetAbility<TacticalHurtReactionAbility>();
		if (IsDead || (ability != null && ability.TacticalHurtReactionAbilityDef.TriggerOnDamage && ability.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsFilter)))
		{
			return;
		}
		GameUtl.GameComponent<PhoenixGame>().PushFasterPhysics();
		RagdollDummy ragdollDummy = GetComponent<RagdollDummy>();
		// With a ragdoll and a hit collider, a strong impact (magnitude above 0.5) or any hit
		// while moving makes the body flinch. The reaction clip's first event whose object name
		// contains "Hurt" is then fired directly instead of playing the clip.
		if ((bool)ragdollDummy && (bool)damageResult.ImpactHit.Collider)
		{
			if (damageResult.ImpactForce.magnitude > 0.5f || TacticalNav.IsNavigating)
			{
				ragdollDummy.AddFlinch(damageResult.ImpactForce, damageResult.ImpactHit);
				AnimationClip reactionAnimation = GetReactionAnimation("Hurt", damageResult);
				if ((bool)reactionAnimation)
				{
					int hurtEventIndex = Array.FindIndex(reactionAnimation.events, (AnimationEvent e) => e.objectReferenceParameter != null && e.objectReferenceParameter.name.Contains("Hurt"));
					if (hurtEventIndex != -1)
					{
						AnimEvents.OnAnimEvent(reactionAnimation.events[hurtEventIndex]);
					}
				}
				return;
			}
		}
		// Otherwise the full hurt animation plays only when standing still, not mounted, and
		// health damage was dealt.
		if (!IsMounted && !TacticalNav.IsNavigating && damageResult.HealthDamage > 0f)
		{
			PlayReactionAnimation("Hurt", damageResult);
		}
	}

	/// <summary>
	/// Picks a reaction action from the actor, the selected equipment, the damage source def, the
	/// statuses and the reaction type, and asks it for a clip; it returns null if none matches.
	/// </summary>
	public AnimationClip GetReactionAnimation(string reactionType, DamageResult damageResult)
	{
		TacActorSimpleReactionAnimActionDef.ReactionContext reactionContext = TacActorSimpleReactionAnimActionDef.MakeContext(this, Equipments.SelectedEquipment, damageResult.Source as BaseDef, Status.Statuses, reactionType);
		return ActorAnimActions.TryGetAnimAction<TacActorSimpleReactionAnimActionDef>(reactionContext)?.GetReactionClip(this);
	}

	public void PlayReactionAnimation(string reactionType, DamageResult damageResult)
	{
		// No reaction plays while aiming, in an action or falling state, or with a deployed
		// shield. The trigger fires even without a new clip, using whatever the default reaction
		// slot already holds.
		if (!CurrentlyAiming && !IsInActionAnimState() && !IsInFallingAnimState() && !Status.HasStatus<ShieldDeployedStatus>())
		{
			AnimationClip reactionAnimation = GetReactionAnimation(reactionType, damageResult);
			if ((bool)reactionAnimation)
			{
				AnimatorOverrides[ActorAnimActions.TacActorAnimActionsDef.DefaultReactionClip] = reactionAnimation;
				AnimatorOverrides.ApplyOverrides();
			}
			Animator.SetTrigger("Reaction");
		}
	}

	/// <summary>
	/// False when the status component is missing, rather than throwing.
	/// </summary>
	public bool HasStatus(StatusDef statusDef)
	{
		return Status && Status.HasStatus(statusDef);
	}

	public bool HasLostHandStatus()
	{
		if ((bool)Status)
		{
			return Status.GetStatusesOfType<UnusableHandStatusDef>().Any();
		}
		return false;
	}

	/// <summary>
	/// Subscriptions are removed before the base death logic. The aim target objects owned by this
	/// actor are destroyed here.
	/// </summary>
	protected override void Die()
	{
		UnsubscribeEvents();
		foreach (KeyValuePair<AimIK, Transform> aimIKTarget in _aimIKTargets)
		{
			UnityEngine.Object.Destroy(aimIKTarget.Value.gameObject);
		}
		base.Die();
		PostProcessDeath(false);
	}

	/// <summary>
	/// Callback passed to Breakable.InitHulk. It only ever clears flags, for pieces whose renderer
	/// is gone or whose collider is missing or disabled.
	/// </summary>
	private void UpdateValidHulkParts()
	{
		Debug.Log("TacticalActor: Update hulk parts on " + this, this);
		for (int i = 0; i < _hulkParts.Length; i++)
		{
			MeshRenderer meshRenderer = _hulkParts[i];
			if (!meshRenderer)
			{
				_validHulkParts[i] = false;
				continue;
			}
			Collider partCollider = meshRenderer.GetComponent<Collider>();
			if (!partCollider || !partCollider.enabled)
			{
				_validHulkParts[i] = false;
			}
		}
	}

	/// <summary>
	/// A new wreck, or a piece count that differs from the saved one, starts with all pieces valid.
	/// With a matching count, pieces saved as invalid are destroyed to restore the broken state.
	/// </summary>
	private void InitHulkParts(Transform bakedMeshesRoot)
	{
		_hulkParts = bakedMeshesRoot.GetComponentsInChildren<MeshRenderer>();
		int partCount = _hulkParts.Length;
		if (_validHulkParts == null || partCount != _validHulkParts.Length)
		{
			_validHulkParts = new bool[partCount];
			for (int i = 0; i < partCount; i++)
			{
				_validHulkParts[i] = true;
			}
		}
		else if (partCount == _validHulkParts.Length)
		{
			for (int j = 0; j < partCount; j++)
			{
				if (!_validHulkParts[j])
				{
					UnityEngine.Object.Destroy(_hulkParts[j].gameObject);
				}
			}
		}
		Breakable.InitHulk(_hulkParts, UpdateValidHulkParts);
	}

	/// <summary>
	/// Once the baked wreck meshes exist, their pieces are set up and a map update is requested
	/// over the bounds of their colliders.
	/// </summary>
	private void RegisterForHulk()
	{
		DebrisChunks.RegisterForHulk(base.transform, Map.NavigableRoot.transform, delegate(Transform bakedMeshesRoot)
		{
			InitHulkParts(bakedMeshesRoot);
			if (Boxify.GetBoundsOfColliders(bakedMeshesRoot.GetComponentsInChildren<Collider>(), out var bounds))
			{
				Map.RequestMapUpdate(new TacticalMap.MapUpdateRequest(bounds, "Tactical actor " + base.name + " is registered for a hulk."));
			}
		});
	}

	/// <summary>
	/// Large actors leave a wreck: agent radius above 0.75 or height above 2.4.
	/// </summary>
	private bool CanLeaveHulk()
	{
		if (!(TacticalNav.AgentNavSettings.AgentRadius > 0.75f))
		{
			return TacticalPerceptionBase.Height > 2.4f;
		}
		return true;
	}

	/// <summary>
	/// Aura and proximity status abilities are removed from a snapshot, so the dead body stops
	/// affecting others.
	/// </summary>
	protected override void PostProcessDeath(bool duringDeserialization)
	{
		base.PostProcessDeath(duringDeserialization);
		foreach (ApplyStatusAbility ability in (from a in GetAbilities<ApplyStatusAbility>()
			where a.IsAura || a.IsProximity
			select a).ToList())
		{
			RemoveAbility(ability);
		}
		if (CanLeaveHulk())
		{
			RegisterForHulk();
		}
	}

	private void OnAnotherActorDeath(DeathReport death)
	{
		if ((Object)death.Actor == (Object)this)
		{
			return;
		}
		// If this actor's vehicle carried the dead actor and this actor holds the mind-control
		// status that the dead actor's death releases, the death is ignored.
		if ((Object)Vehicle != (Object)null && Vehicle.Passengers.Contains(death.Actor))
		{
			MindControlStatusDef mindControlStatusDef = death.Actor.GetAbility<DieAbility>().DieAbilityDef.StatusesToUnapplyFromMount.OfType<MindControlStatusDef>().FirstOrDefault();
			if ((Object)mindControlStatusDef != (Object)null && Status.GetStatus<MindControlStatus>(mindControlStatusDef) != null)
			{
				return;
			}
		}
		// A mind-controlled victim counts for its original faction.
		TacticalFaction tacticalFaction = death.Actor.TacticalFaction;
		if ((Object)death.Actor.Status != (Object)null && death.Actor.Status.GetStatus<MindControlStatus>() != null)
		{
			tacticalFaction = TacticalLevel.GetTacticalFaction(death.Actor.Status.GetStatus<MindControlStatus>().OriginalFaction);
		}
		// A friendly death costs this actor the victim's will point worth. An enemy killed by this
		// actor grants that worth and a kill contribution, for example ±2 for a worth of 2.
		FactionRelation factionRelation = RelationTo(tacticalFaction);
		int willPointWorth = death.Actor.TacticalActorBaseDef.WillPointWorth;
		if (factionRelation == FactionRelation.Friend)
		{
			CharacterStats.WillPoints.Subtract(willPointWorth);
		}
		if (factionRelation == FactionRelation.Enemy && (Object)death.Killer == (Object)this)
		{
			CharacterStats.WillPoints.Add(willPointWorth);
			Contribution.AddForKillingActor(death.Actor);
		}
	}

	/// <summary>
	/// The actor's animator and every item side animator run at the effective game time scale.
	/// </summary>
	private void SyncTimeScale()
	{
		Animator.speed = Timing.EffectiveScale;
		foreach (TacticalItem tacticalItem in AddonsManager.RootAddon.OfType<TacticalItem>())
		{
			if ((bool)tacticalItem.SideAnimator)
			{
				tacticalItem.SideAnimator.speed = Timing.EffectiveScale;
			}
		}
	}

	private void OnTimingScaleChanged(Timing timing)
	{
		SyncTimeScale();
	}

	/// <summary>
	/// A map change refreshes the idle pose only when the actor is active and nothing is executing.
	/// </summary>
	private void OnMapUpdated()
	{
		if (!HasExecutingAbility() && IsActive)
		{
			IdleAbility.ForceRefresh();
		}
	}

	/// <summary>
	/// True if any shoot ability of the selected weapon is enabled under the filter.
	/// </summary>
	public bool CanShoot(IAbilityDisabledStatesFilter filter = null)
	{
		return GetAbilities<ShootAbility>(Equipments.SelectedWeapon).FirstOrDefault((ShootAbility ab) => ab.IsEnabled(filter)) != null;
	}

	public bool CanUseEquipmentAbility(IAbilityDisabledStatesFilter filter = null)
	{
		TacticalAbility ability = GetAbility<TacticalAbility>(Equipments.SelectedEquipment);
		if (ability == null)
		{
			return false;
		}
		return ability.IsEnabled(filter);
	}

	/// <summary>
	/// Stops only for a newly visible actor whose perception def asks others to stop. A negative
	/// range setting removes the distance limit; with a range of 10, an actor spotted 12 away does
	/// not stop movement.
	/// </summary>
	public bool ShouldStopMovingOnVisibilityChanged(TacticalActorBase other, bool visible)
	{
		if (!visible || !ShouldStopMovingOnActorSpotted)
		{
			return false;
		}
		if (other?.TacticalPerceptionBase.TacticalPerceptionBaseDef.ShouldOthersStopOnRevealingMe != true)
		{
			return false;
		}
		float stopIfActorSpottedBelowThisRange = TacticalLevel.TacticalLevelControllerDef.StopIfActorSpottedBelowThisRange;
		if (stopIfActorSpottedBelowThisRange >= 0f && Vector3.Distance(base.Pos, other.Pos) > stopIfActorSpottedBelowThisRange)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Reacts only while navigating. Enemies raise the seen sound, plus a detection notification
	/// for player units, before the stop decision.
	/// </summary>
	public void OnActorVisibilityChanged(TacticalActorBase other, bool visible)
	{
		if (!TacticalNav.IsNavigating)
		{
			return;
		}
		bool isEnemy = other.RelationTo(TacticalFaction) == FactionRelation.Enemy;
		if (isEnemy)
		{
			if (IsControlledByPlayer)
			{
				TacActorEventusComponent.RaiseEvent(SharedData.SharedSoundEvents.EnemyDetectionNotification);
			}
			TacActorEventusComponent.RaiseEvent(SharedData.SharedSoundEvents.EnemySeen);
		}
		if (ShouldStopMovingOnVisibilityChanged(other, visible))
		{
			StopReason stopReason = (isEnemy ? StopReason.EnemySeen : StopReason.ActorSeen);
			// Seen civilians that are not enemies never stop movement.
			if (stopReason == StopReason.ActorSeen && other.HasGameTag(SharedData.SharedGameTags.CivilianTag))
			{
				return;
			}
			TacticalNav.StopWhenPossible(stopReason);
			Debug.Log($"{base.name} is ready to stop. StopReason - '{stopReason}: {other.name}'");
		}
	}

	/// <summary>
	/// Slot-handled slots report health changes to OnSlotHealthChange. Equipment health gets its
	/// owner set so OnEquipmentHealthChange can cast stat.Owner back to the equipment.
	/// </summary>
	public void OnAddonAttached(Addon addon)
	{
		foreach (ItemSlot slot in addon.ProvidedSlots.OfType<ItemSlot>())
		{
			if (slot.DamageHandler == DamageHandler.Slot)
			{
				slot.GetHealth().StatChangeEvent += OnSlotHealthChange;
			}
		}
		if (addon is Equipment equipment)
		{
			equipment.GetHealth().Owner = equipment;
			equipment.GetHealth().StatChangeEvent += OnEquipmentHealthChange;
		}
	}

	/// <summary>
	/// Reverses OnAddonAttached, including clearing the equipment health owner.
	/// </summary>
	public void OnAddonDetached(Addon addon)
	{
		foreach (ItemSlot slot in addon.ProvidedSlots.OfType<ItemSlot>())
		{
			if (slot.DamageHandler == DamageHandler.Slot)
			{
				slot.GetHealth().StatChangeEvent -= OnSlotHealthChange;
			}
		}
		if (addon is Equipment equipment)
		{
			equipment.GetHealth().Owner = null;
			equipment.GetHealth().StatChangeEvent -= OnEquipmentHealthChange;
		}
	}

	/// <summary>
	/// Created lazily, one per AimIK, named with the current count and parented under the map's
	/// actor transforms.
	/// </summary>
	public Transform GetAimIKTargetTransform(AimIK aimIK)
	{
		if (_aimIKTargets.TryGetValue(aimIK, out var value))
		{
			return value;
		}
		value = new GameObject($"AimPoint-{_aimIKTargets.Count}-{base.name}").transform;
		value.SetParent(Map.TacActorTransforms.transform);
		_aimIKTargets.Add(aimIK, value);
		return value;
	}

	/// <summary>
	/// Does nothing without AimIK or when the state already matches. Enabling is turned into
	/// disabling when nothing is selected or the equipment does not use aim IK. The solver aims
	/// with the given transform, or else with the equipment's.
	/// </summary>
	public void AimEnable(bool enable, Transform aimTransform = null)
	{
		if (!(AimIK == null) && enable != AimIK.enabled)
		{
			if (Equipments.SelectedEquipment == null || !Equipments.SelectedEquipment.EquipmentDef.UseAimIK)
			{
				enable = false;
			}
			if (enable)
			{
				if (aimTransform == null)
				{
					AimIK.solver.transform = Equipments.SelectedEquipment.AimTransform;
				}
				else
				{
					AimIK.solver.transform = aimTransform;
				}
				AimIK.enabled = true;
			}
			else
			{
				AimIK.enabled = false;
			}
		}
	}

	/// <summary>
	/// Any found AimIK starts with no target, zero weight and disabled, until equipment selection
	/// enables it.
	/// </summary>
	private void InitIK()
	{
		AimIK = GetComponentInChildren<AimIK>();
		if ((bool)AimIK)
		{
			AimIK.solver.target = null;
			AimIK.solver.IKPositionWeight = 0f;
			AimIK.enabled = false;
		}
	}

	public override void WriteDebugInfo(TextWriter writer, string prefix)
	{
		base.WriteDebugInfo(writer, prefix);
		writer.WriteLine(prefix + "  Traits: " + string.Join(",", AbilityTraits));
		writer.WriteLine($"{prefix}  {Health}");
		writer.WriteLine($"{prefix}  {CharacterStats.ActionPoints}");
		writer.WriteLine($"{prefix}  {CharacterStats.WillPoints}");
		writer.WriteLine($"{prefix}  {CharacterStats.CarryWeight}");
		if ((Object)TacticalNav != (Object)null)
		{
			writer.WriteLine(prefix + "  IsExecutingFacing: " + TacticalNav.IsExecutingFacing);
			writer.WriteLine(prefix + "  IsNavigating: " + TacticalNav.IsNavigating);
		}
		if ((bool)Equipments)
		{
			writer.WriteLine(prefix + "  Selected Equipment: " + ((Equipments.SelectedEquipment != null) ? Equipments.SelectedEquipment.EquipmentDef.name : "null"));
			writer.Write(prefix + "  Equipments: ");
			foreach (Item item in Equipments.Items)
			{
				writer.Write(item?.ItemDef.name + ", ");
			}
			writer.WriteLine();
		}
		if ((bool)Inventory && Inventory.Items.Any())
		{
			writer.Write(prefix + "  Inventory: ");
			foreach (Item inventoryItem in Inventory.Items)
			{
				writer.Write(inventoryItem?.ItemDef.name + ", ");
			}
			writer.WriteLine();
		}
		if ((bool)Vehicle && Vehicle.Passengers.Any())
		{
			writer.Write(prefix + "  Passengers: ");
			foreach (TacticalActorBase passenger in Vehicle.Passengers)
			{
				writer.Write(passenger?.name + ", ");
			}
			writer.WriteLine();
		}
		List<UnitHistoryItem> itemsList = Contribution?.History.GetItemsList();
		if (itemsList != null)
		{
			writer.Write(prefix + "  Contribution History: ");
			foreach (UnitHistoryItem historyItem in itemsList)
			{
				writer.Write(string.Concat(historyItem, "; "));
			}
			writer.WriteLine();
		}
	}

	/// <summary>
	/// Only for defs with surface facing: forward is tilted to the average navigation normal under
	/// the agent's radius, and the model is offset by the reported height.
	/// </summary>
	private void AlignToSurface()
	{
		if (TacticalNav.TacticalNavDef.SurfaceFacing)
		{
			float height;
			Vector3 averageNavNormalInArea = Map.GetAverageNavNormalInArea(Pos, TacticalNav.AgentNavSettings.AgentRadius, TacticalNav.NavAreas, out height);
			SetForward(Utl.Get3dDirectionForSurface(base.transform.forward, averageNavNormalInArea), averageNavNormalInArea);
			SetModelYOffset(height);
		}
	}

	public override void SetForward(Vector3 forward, Vector3 up)
	{
		base.SetForward(forward, up);
		// Logs the current and next animation clips when a non-zero up vector has a y component
		// below 0.5.
		if (!(up == Vector3.zero) && !(up.y >= 0.5f))
		{
			AnimatorClipInfo currentClipInfo = Animator.GetCurrentAnimatorClipInfo(0).FirstOrDefault();
			AnimatorClipInfo nextClipInfo = Animator.GetNextAnimatorClipInfo(0).FirstOrDefault();
			Debug.LogError(string.Format("Actor {0} has suspiciously low UP vector! Frame: {1}. Current animation is {2} -> {3}\n", base.name, Time.frameCount, currentClipInfo.clip?.name, nextClipInfo.clip?.name) + $"current TravelType is {Animator.GetInteger("TravelType")}", this);
		}
	}

	public override void OnSupportStructChanged()
	{
		base.OnSupportStructChanged();
		// A dead, skinned actor too small to leave a wreck, and not ragdolling, is checked for
		// floor inside a 1-unit box at its center of mass. Without floor, the body is moved to a
		// fixed far-off position, hidden and made non-interactable.
		if (IsDead && (bool)GetComponentInChildren<SkinnedMeshRenderer>() && !CanLeaveHulk())
		{
			RagdollDieAbility ability = GetAbility<RagdollDieAbility>();
			if (ability != null && !ability.IsRagdolling())
			{
				Vector3 centerOfMass = ability.GetCenterOfMass();
				Bounds bounds = new Bounds(centerOfMass, Vector3.one);
				if (!Physics.CheckBox(bounds.center, bounds.extents, Quaternion.identity, UnityLayers.FloorAllMask))
				{
					SetPosition(new Vector3(-999f, -199f, -999f));
					TacticalActorView.RequestForceHidden();
					TacticalPerception.SetInteractable(interactable: false);
					Debug.Log("Teleporting dead body far far away: " + this, this);
				}
			}
		}
	}

	/// <summary>
	/// Applies to every body slot and always returns true.
	/// </summary>
	public bool Highlight(bool highlight, bool friendly, bool ability)
	{
		foreach (ItemSlot slot in BodyState.GetSlots())
		{
			slot.Highlight(highlight, friendly, ability);
		}
		return true;
	}

	/// <summary>
	/// Stores the shader so that OnSelectedEquipmentChanged can reapply it, then sets it on every
	/// slot.
	/// </summary>
	public void SetSpecialShader(Shader shader)
	{
		_specialShader = shader;
		foreach (ItemSlot slot in BodyState.GetSlots())
		{
			slot.SetSpecialShader(shader);
		}
	}

	public IEnumerable<Renderer> GetHighlightableRenderers()
	{
		foreach (ItemSlot slot in BodyState.GetSlots())
		{
			foreach (Renderer highlightableRenderer in slot.GetHighlightableRenderers())
			{
				yield return highlightableRenderer;
			}
		}
	}

	public bool HasHighlightGameTag(GameTagDef gameTag)
	{
		return GameTags.Contains(gameTag);
	}
}
