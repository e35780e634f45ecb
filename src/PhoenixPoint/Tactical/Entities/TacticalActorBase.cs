/*
 * Base tactical-battle actor that ties one game object's components (level, perception,
 * navigation, inventory, statuses, addons, animator) into a single entity with health, faction,
 * tags and damage handling. Enter-play runs in stages: PrepareEnterPlay builds addons, tags,
 * animator and stats, OnEnterPlay settles source and faction, and FinalizeEnterPlay registers the
 * actor with the level controller. Save and load go through RecordInstanceData and
 * ProcessInstanceData, which round-trip tags, stats, statuses and items via
 * TacActorBaseInstanceData. Incoming hits arrive at ApplyDamage, which skips dead actors and hands
 * off to the virtual ApplyDamageInternal; death is detected by the Health change handler, not by
 * the damage code. The actor also serves as its own single damage receiver and as the AI's
 * evaluation target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base;
using Base.AI;
using Base.AI.Defs;
using Base.Cameras;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Animations;
using Base.Entities.Statuses;
using Base.Serialization.General;
using Base.UI;
using Base.Utils;
using Base.Utils.Animations;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Tactical.AI;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.UI;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities
{
	[SerializeType(InheritCustomCreateFrom = typeof(ActorComponent))]
	public class TacticalActorBase : ActorComponent, IDamageReceiver, IDamageable, IAddonsManagerProvider, IGameTagsProvider, IAIActor, IDebugInfoWriter
	{
		/// <summary>
		/// Typed view of the actor's def, read on every access through Def&lt;T&gt;().
		/// </summary>
		public TacticalActorBaseDef TacticalActorBaseDef
		{
			get
			{
				return this.Def<TacticalActorBaseDef>();
			}
		}

		/// <summary>
		/// Raised from SetFaction only when the faction object actually changes, with the old and
		/// new factions.
		/// </summary>
		public event TacticalActorBase.ActorFactionChangedHandler FactionChangedEvent;

		/// <summary>
		/// Predicate used by RecordInstanceData to drop the tags captured in __staticActorTags, so
		/// only tags added on top of them are saved.
		/// </summary>
		private bool IsStaticActorTag(GameTagDef t)
		{
			return this.__staticActorTags.Contains(t);
		}

		public CameraDirector CameraDirector
		{
			get
			{
				return this.TacticalLevel.View.CameraDirector;
			}
		}

		public AnimEventReceiver AnimEvents { get; protected set; }

		public Animator Animator { get; protected set; }

		public AnimatorClipOverrides AnimatorOverrides { get; protected set; }

		public TacActorAnimActions ActorAnimActions { get; protected set; }

		public AddonsManager AddonsManager { get; private set; }

		public GameTagsList GameTags { get; private set; }

		public SharedData SharedData
		{
			get
			{
				return this.TacticalLevel.SharedData;
			}
		}

		public ActionComponent ActionComponent { get; protected set; }

		public TacticalLevelController TacticalLevel { get; protected set; }

		public TacticalPerceptionBase TacticalPerceptionBase { get; protected set; }

		public TacticalMap Map
		{
			get
			{
				return this.TacticalLevel.Map;
			}
		}

		public TacticalActorViewBase TacticalActorViewBase { get; protected set; }

		public NavMeshNavigationComponent NavigationComponent { get; protected set; }

		public ViewElementDef ViewElementDef { get; set; }

		public InventoryComponent Inventory { get; protected set; }

		public StatusComponent Status { get; protected set; }

		public TimingScaleCombiner TimingScale { get; protected set; }

		public GeoTacUnitId GeoUnitId { get; private set; }

		public TacticalContribution Contribution { get; private set; }

		[SerializeMember]
		public int DeploymentCost { get; set; }

		[SerializeMember]
		public bool HasEnteredPlay { get; protected set; }

		/// <summary>
		/// Health at or below 1e-5 counts as dead, so a value like 0.000001 left over by float
		/// arithmetic still reads as dead.
		/// </summary>
		public bool IsDead
		{
			get
			{
				return (float)this.Health < 1E-05f;
			}
		}

		public bool IsAlive
		{
			get
			{
				return !this.IsDead;
			}
		}

		/// <summary>
		/// True when dead or when any current status is a TacStatus whose DisablesActor flag is
		/// set; statuses of other types never disable.
		/// </summary>
		public bool IsDisabled
		{
			get
			{
				return this.IsDead || this.Status.Statuses.Any((Status s) => (s as TacStatus)?.DisablesActor ?? false);
			}
		}

		public bool IsStunned
		{
			get
			{
				return this.Status.HasStatus<StunStatus>();
			}
		}

		public bool IsCloaked
		{
			get
			{
				return this.GameTags.Contains(this.SharedData.SharedGameTags.CloakedTag);
			}
		}

		public object LastDamageSource { get; protected set; }

		public DamageTypeBaseEffectDef LastDamageType { get; protected set; }

		public Vector3 CurrentDamageForce { get; protected set; }

		/// <summary>
		/// A dead actor never reports active, whatever the base component says.
		/// </summary>
		public override bool IsActive
		{
			get
			{
				return this.IsAlive && base.IsActive;
			}
		}

		public Vector3 VisionPoint
		{
			get
			{
				return this.TacticalPerceptionBase.VisionPoint;
			}
		}

		public bool IsRevealedToViewer
		{
			get
			{
				return this.TacticalActorViewBase.IsRevealed;
			}
		}

		public bool IsFromViewerFaction
		{
			get
			{
				return this.TacticalLevel.View.ViewerFaction == this.TacticalFaction;
			}
		}

		public TacticalFaction TacticalFaction { get; protected set; }

		/// <summary>
		/// False while the level or its current faction is null, so it can be read safely before
		/// the level is set up.
		/// </summary>
		public bool DuringOwnTurn
		{
			get
			{
				return this.TacticalLevel != null && this.TacticalLevel.CurrentFaction != null && this.TacticalLevel.CurrentFaction == this.TacticalFaction;
			}
		}

		public int TurnNumber
		{
			get
			{
				return this.TacticalFaction.TurnNumber;
			}
		}

		public bool Interactable
		{
			get
			{
				return this.TacticalPerceptionBase != null && this.TacticalPerceptionBase.Interactable;
			}
		}

		public bool IsOrganic
		{
			get
			{
				return this.HasGameTag(this.SharedData.SharedGameTags.Substances.OrganicTag);
			}
		}

		public bool IsMetallic
		{
			get
			{
				return this.HasGameTag(this.SharedData.SharedGameTags.Substances.MetallicTag);
			}
		}

		/// <summary>
		/// Looked up once and cached in _aiActor; a null result is not cached, so the lookup
		/// repeats on later reads.
		/// </summary>
		public TacAIActor AIActor
		{
			get
			{
				return this._aiActor ?? (this._aiActor = base.GetComponent<TacAIActor>());
			}
		}

		/// <summary>
		/// Not cached, so each read calls GetComponent.
		/// </summary>
		public VehicleComponent Vehicle
		{
			get
			{
				return base.GetComponent<VehicleComponent>();
			}
		}

		/// <summary>
		/// Null-safe on both Status and the MountedStatus, so it returns null before Status is
		/// assigned or when no such status exists.
		/// </summary>
		public VehicleComponent Mount
		{
			get
			{
				return this.Status?.GetStatus<MountedStatus>()?.Vehicle;
			}
		}

		public bool IsOffMap
		{
			get
			{
				return this.Status.GetStatus<OffMapStatus>() != null;
			}
		}

		public bool IsMounted
		{
			get
			{
				return this.Mount != null;
			}
		}

		public string DisplayName
		{
			get
			{
				return this.GetDisplayName();
			}
		}

		public ICollection<ViewElementDef> ClassViewElementDefs
		{
			get
			{
				return this._classViewElementDefs;
			}
		}

		public void SetDebugInfoState(string description, bool writeToLog = true)
		{
			this._debugInfoState = description;
			if (writeToLog)
			{
				Debug.Log(base.name + ": " + description);
			}
		}

		/// <summary>
		/// TacticalLevel is resolved from the owning level before base.Initialize runs, then the
		/// sibling components are fetched and cached in the properties.
		/// </summary>
		public override void Initialize()
		{
			this.TacticalLevel = GameUtl.LevelOf(base.gameObject).GetComponent<TacticalLevelController>();
			base.Initialize();
			this.TacticalActorViewBase = base.GetComponent<TacticalActorViewBase>();
			this.TacticalPerceptionBase = base.GetComponent<TacticalPerceptionBase>();
			this.NavigationComponent = base.GetComponent<NavMeshNavigationComponent>();
			this.ActionComponent = base.GetComponent<ActionComponent>();
			// Takes the first component whose exact runtime type is InventoryComponent, so
			// components of derived inventory types are skipped.
			this.Inventory = (from invComp in base.GetComponents<InventoryComponent>()
			where invComp.GetType() == typeof(InventoryComponent)
			select invComp).FirstOrDefault<InventoryComponent>();
			this.Status = base.GetComponent<StatusComponent>();
			// Adds a fresh TimingScaleCombiner bound to this actor's timing; ApplyDamageInternal
			// later pushes firing slowdown scales onto it.
			this.TimingScale = base.gameObject.AddComponent<TimingScaleCombiner>();
			this.TimingScale.SetTiming(this.Timing);
			TacticalActorViewBase tacticalActorViewBase = this.TacticalActorViewBase;
			// Default view element comes from the view's def, or null when the actor has no
			// TacticalActorViewBase.
			this.ViewElementDef = ((tacticalActorViewBase != null) ? tacticalActorViewBase.TacticalActorViewBaseDef.ViewElementDef : null);
		}

		/// <summary>
		/// Creates the tag list on first use, and with ReplaceExistingExclusive a new tag replaces
		/// an existing one it excludes instead of failing.
		/// </summary>
		public GameTagsList AddGameTags(GameTagsList gameTagsList)
		{
			if (this.GameTags == null)
			{
				this.GameTags = new GameTagsList();
			}
			this.GameTags.MergeRange(gameTagsList, GameTagAddMode.ReplaceExistingExclusive);
			return this.GameTags;
		}

		/// <summary>
		/// Removes each given tag and returns the live list; it expects GameTags to exist already.
		/// </summary>
		public GameTagsList RemoveGameTags(GameTagsList gameTagsList)
		{
			foreach (GameTagDef gameTagDef in gameTagsList)
			{
				this.GameTags.Remove(gameTagDef);
			}
			return this.GameTags;
		}

		/// <summary>
		/// With needAll false, one shared tag is enough; with needAll true, every given tag must be
		/// present.
		/// </summary>
		public bool HasGameTags(GameTagsList gameTags, bool needAll = false)
		{
			return this.GameTags.ContainsSubset(gameTags, needAll, null);
		}

		public bool HasGameTags(ICollection<GameTagDef> gameTags, bool needAll = false)
		{
			return this.GameTags.ContainsSubset(gameTags, needAll, null);
		}

		public bool HasGameTag(GameTagDef gameTag)
		{
			return this.GameTags.Contains(gameTag);
		}

		/// <summary>
		/// Rebuilt from scratch each call: class proficiency abilities flagged to use their view
		/// elements contribute their ability view element defs.
		/// </summary>
		protected void UpdateClassViewElementDefs()
		{
			this._classViewElementDefs.Clear();
			IEnumerable<ClassProficiencyAbility> abilities = this.GetAbilities<ClassProficiencyAbility>();
			if (abilities.Any<ClassProficiencyAbility>())
			{
				IEnumerable<TacticalAbilityViewElementDef> collection = from cp in abilities
				where cp.ClassProficiencyAbilityDef.UseViewElementsForClass
				select cp.TacticalAbilityDef.ViewElementDef;
				this._classViewElementDefs.AddRange(collection);
			}
			// Fallback so the collection never ends up empty: with no qualifying abilities the
			// actor's own ViewElementDef is the single entry.
			if (this._classViewElementDefs.Count == 0)
			{
				this._classViewElementDefs.Add(this.ViewElementDef);
			}
		}

		/// <summary>
		/// Name priority: the override name, then DisplayName1 and DisplayName2 joined by a space
		/// when DisplayName2 exists, otherwise DisplayName1 alone.
		/// </summary>
		public string GetDisplayName()
		{
			string displayName;
			if (this._overrideName != null)
			{
				displayName = this._overrideName.Localize(null);
			}
			else if (this.ViewElementDef.DisplayName2 != null)
			{
				displayName = this.ViewElementDef.DisplayName1.Localize(null) + " " + this.ViewElementDef.DisplayName2.Localize(null);
			}
			else
			{
				displayName = this.ViewElementDef.DisplayName1.Localize(null);
			}
			// An empty localized result falls back to the scene object name and logs an error
			// naming the DisplayName1 localization key.
			if (string.IsNullOrEmpty(displayName))
			{
				displayName = base.name;
				Debug.LogError("UI Squad member portrait controller will display actor name in the scene instead of soldier name. There's no localized name behind '" + this.ViewElementDef.DisplayName1.LocalizationKey + "' localization bind or custom actor name.");
			}
			return displayName;
		}

		/// <summary>
		/// Base actors report no move-and-act reach; subclasses override both overloads.
		/// </summary>
		public virtual float GetMaxMoveAndActRange(Equipment equipment, IMoveAbility moveAbility = null)
		{
			return 0f;
		}

		public virtual float GetMaxMoveAndActRange(TacticalAbility ability, IMoveAbility moveAbility = null)
		{
			return 0f;
		}

		/// <summary>
		/// Applies saved or spawn data: view element and name overrides, extra tags, faction, unit
		/// id, stats, items, statuses, model pose and contribution.
		/// </summary>
		public override void ProcessInstanceData(ActorInstanceData instanceData)
		{
			base.ProcessInstanceData(instanceData);
			TacActorBaseInstanceData tacActorBaseInstanceData = (TacActorBaseInstanceData)instanceData;
			if (tacActorBaseInstanceData.OverrideViewElement != null)
			{
				this.ViewElementDef = tacActorBaseInstanceData.OverrideViewElement;
			}
			this._overrideName = tacActorBaseInstanceData.OverrideName;
			// Snapshot of the tags present before the saved extra tags are merged;
			// RecordInstanceData subtracts this set so a save-load cycle does not pile up
			// duplicates. GameTags must already exist at this point.
			this.__staticActorTags = new List<GameTagDef>(this.GameTags);
			List<GameTagDef> additionalGameTags = tacActorBaseInstanceData.AdditionalGameTags;
			if (additionalGameTags != null)
			{
				this.GameTags.MergeRange(additionalGameTags, GameTagAddMode.ReplaceExistingExclusive);
			}
			if (tacActorBaseInstanceData.FactionDef != null)
			{
				// Faction is only changed when the data names one; otherwise OnEnterPlay later
				// falls back to the def's faction.
				this.SetFaction(this.TacticalLevel.GetTacticalFaction(tacActorBaseInstanceData.FactionDef), tacActorBaseInstanceData.MissionParticipant);
			}
			this.GeoUnitId = tacActorBaseInstanceData.GeoUnitId;
			// Stats are restored before items and statuses, so statuses applied below act on the
			// restored stat values.
			this.ProcessInstanceDataStats(instanceData);
			this.RestoreItems(this.Inventory, tacActorBaseInstanceData.InventoryItems);
			if (tacActorBaseInstanceData.Statuses != null)
			{
				foreach (Status status in tacActorBaseInstanceData.Statuses)
				{
					this.Status.ApplyStatus(status);
				}
			}
			if (tacActorBaseInstanceData.ModelPose != null)
			{
				// The pose is applied to the child transform whose name is stored in the pose
				// data.
				PoseTransform.Apply(base.transform.Find(tacActorBaseInstanceData.ModelPose.Name), tacActorBaseInstanceData.ModelPose);
			}
			// Contribution tracking only exists for actors whose def has a substance type tag,
			// here rebuilt with the saved totals and mission history.
			if (this.TacticalActorBaseDef.SubstanceTypeTag)
			{
				this.Contribution = new TacticalContribution(this, tacActorBaseInstanceData.Contribution, tacActorBaseInstanceData.CurrentMissionHistory);
			}
		}

		/// <summary>
		/// Only the deserialization path finishes the DieAbility's death handling; the live path
		/// goes through Die.
		/// </summary>
		protected virtual void PostProcessDeath(bool duringDeserialization)
		{
			if (duringDeserialization)
			{
				this.GetAbility<DieAbility>()?.PostProcessDeath();
			}
		}

		/// <summary>
		/// Copies only stats that already exist on this actor by name; saved stats with unknown
		/// names are silently skipped.
		/// </summary>
		protected virtual void ProcessInstanceDataStats(ActorInstanceData instanceData)
		{
			TacActorBaseInstanceData tacActorBaseInstanceData = (TacActorBaseInstanceData)instanceData;
			if (tacActorBaseInstanceData.Stats != null)
			{
				using (List<BaseStat>.Enumerator enumerator = tacActorBaseInstanceData.Stats.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						BaseStat baseStat = enumerator.Current;
						BaseStat stat = this.Status.GetStat(baseStat.Name, null);
						if (stat != null)
						{
							stat.CopyFrom(baseStat, false);
						}
					}
				}
			}
		}

		/// <summary>
		/// Does nothing when either argument is null; otherwise each saved item is matched to an
		/// existing addon or newly created.
		/// </summary>
		protected void RestoreItems(InventoryComponent inventory, List<ItemData> itemsData)
		{
			if (inventory == null || itemsData == null)
			{
				return;
			}
			// Switched off so the inventory does not add its default items on enter play on top of
			// the restored ones.
			inventory.AddItemsOnEnterPlay = false;
			using (List<ItemData>.Enumerator enumerator = itemsData.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ItemData itemData = enumerator.Current;
					AddonsManager addonsManager = this.AddonsManager;
					TacticalItem existingItem;
					if (addonsManager == null)
					{
						existingItem = null;
					}
					else
					{
						Addon rootAddon = addonsManager.RootAddon;
						// Match is by def only, taking the first root addon whose AddonDef equals
						// the saved ItemDef.
						existingItem = (TacticalItem)((rootAddon != null) ? rootAddon.FirstOrDefault((Addon a) => a.AddonDef == itemData.ItemDef) : null);
					}
					TacticalItem restoredItem = existingItem;
					bool isNewItem = false;
					// Only newly instantiated items are added to the inventory; reused addons
					// already belong to the actor and just get their data, health and armor
					// overwritten.
					if (restoredItem == null)
					{
						restoredItem = Repo.Instantiate<TacticalItem>(itemData.ItemDef, null, null, null, false);
						isNewItem = true;
					}
					restoredItem.CommonItemData.LoadFromData(itemData);
					restoredItem.GetHealth().Set(itemData.Health, true);
					restoredItem.GetArmor().Set(itemData.Armor, true);
					if (isNewItem)
					{
						inventory.AddItem(restoredItem, null);
					}
				}
			}
		}

		/// <summary>
		/// Returns null, not an empty list, for a null inventory, which RestoreItems then treats as
		/// nothing to restore.
		/// </summary>
		protected List<ItemData> RecordItems(IEnumerable<TacticalItem> inventory)
		{
			if (inventory == null)
			{
				return null;
			}
			List<ItemData> itemsData = new List<ItemData>();
			foreach (TacticalItem tacticalItem in inventory)
			{
				itemsData.Add(tacticalItem.ToItemData());
			}
			return itemsData;
		}

		/// <summary>
		/// Mirror of ProcessInstanceData: writes def, view and name overrides, faction,
		/// participant, unit id, extra tags, contribution, stats, statuses and items.
		/// </summary>
		protected override void RecordInstanceData(ActorInstanceData instData)
		{
			base.RecordInstanceData(instData);
			TacActorBaseInstanceData tacActorBaseInstanceData = (TacActorBaseInstanceData)instData;
			tacActorBaseInstanceData.TacticalActorBaseDef = this.TacticalActorBaseDef;
			tacActorBaseInstanceData.OverrideViewElement = this.ViewElementDef;
			tacActorBaseInstanceData.OverrideName = this._overrideName;
			// TacticalFaction must be set when recording; there is no null check here.
			tacActorBaseInstanceData.FactionDef = this.TacticalFaction.TacticalFactionDef;
			tacActorBaseInstanceData.MissionParticipant = this.MissionParticipant;
			tacActorBaseInstanceData.GeoUnitId = this.GeoUnitId;
			// Saves the full tag list minus the static snapshot, e.g. static tags {A, B} plus
			// runtime tag C saves only [C].
			tacActorBaseInstanceData.AdditionalGameTags = this.GameTags.ToList<GameTagDef>();
			tacActorBaseInstanceData.AdditionalGameTags.RemoveAll(new Predicate<GameTagDef>(this.IsStaticActorTag));
			if (this.Contribution != null)
			{
				tacActorBaseInstanceData.Contribution = this.Contribution.Contribution;
				tacActorBaseInstanceData.CurrentMissionHistory = this.Contribution.History;
			}
			if (this.Status != null)
			{
				// CarryWeight is left out of the saved stats, matched against the enum name
				// case-insensitively.
				tacActorBaseInstanceData.Stats = new List<BaseStat>(from s in this.Status.StatsRepo.Stats
				where !s.Name.Equals(StatModificationTarget.CarryWeight.ToString(), StringComparison.OrdinalIgnoreCase)
				select s);
				tacActorBaseInstanceData.Statuses = new List<Status>(this.Status.Statuses);
			}
			InventoryComponent inventory = this.Inventory;
			tacActorBaseInstanceData.InventoryItems = this.RecordItems((inventory != null) ? inventory.Items.OfType<TacticalItem>() : null);
		}

		/// <summary>
		/// Order matters: addons and tags first so items exist, then the animator, initial items,
		/// stat setup, stat limits via UpdateStats, and finally ResetStatValues, which fills Health
		/// to the maximum that UpdateStats just set.
		/// </summary>
		protected override void PrepareEnterPlay()
		{
			base.PrepareEnterPlay();
			this.SetupAddonsManagerAndTags();
			this.SetupAnimator();
			this.SetupInitialItems();
			this.SetupStats();
			this.UpdateStats();
			this.ResetStatValues();
		}

		/// <summary>
		/// Runs after PrepareEnterPlay and before the base enter-play step, fixing up the source
		/// and faction first.
		/// </summary>
		protected override void OnEnterPlay()
		{
			MonoBehaviour monoBehaviour = this.Source as MonoBehaviour;
			// An inactive source object is replaced by a LostSource wrapper after logging the
			// object's path.
			if (monoBehaviour && !monoBehaviour.gameObject.activeInHierarchy)
			{
				Debug.LogError(string.Concat(new string[]
				{
					"The source \"",
					UnityUtil.GetFindPath(null, monoBehaviour.transform),
					"\" of actor ",
					this.name,
					" is inactive in the scene. Most probably the scene has changed and you loaded old save that it was not. Removing the source!"
				}), this);
				this.Source = new LostSource(monoBehaviour);
			}
			// Actors still without a faction get the one from their def; if the mission has no
			// such faction an error is logged and SetFaction is still called with null.
			if (this.TacticalFaction == null)
			{
				TacticalFaction tacticalFaction = this.TacticalLevel.GetTacticalFaction(this.TacticalActorBaseDef.FactionDef);
				if (tacticalFaction == null)
				{
					Debug.LogError(this.name + " is of faction " + this.TacticalActorBaseDef.FactionDef.name + ", but this faction is not initialized in the current mission.", this);
				}
				this.SetFaction(tacticalFaction, this.MissionParticipant);
			}
			this.UpdateClassViewElementDefs();
			base.OnEnterPlay();
		}

		/// <summary>
		/// Registered with the level only after the base finalize step, and HasEnteredPlay is
		/// flagged last, so it is true only once the level knows the actor.
		/// </summary>
		protected override void FinalizeEnterPlay()
		{
			base.FinalizeEnterPlay();
			// An actor that enters play already dead (for example from a save) completes its death
			// processing before the level sees it.
			if (this.IsDead)
			{
				this.PostProcessDeath(true);
			}
			this.TacticalLevel.ActorEnteredPlay(this);
			this.HasEnteredPlay = true;
		}

		/// <summary>
		/// Level is told before the base exit runs.
		/// </summary>
		public override void OnExitPlay()
		{
			this.TacticalLevel.ActorExitedPlay(this);
			base.OnExitPlay();
		}

		/// <summary>
		/// When an addons component exists, its manager's tag list becomes GameTags, so tags on the
		/// actor and its addons live in one shared list.
		/// </summary>
		private void SetupAddonsManagerAndTags()
		{
			AddonsComponent addonsComponent = base.GetComponent<AddonsComponent>();
			if (addonsComponent != null)
			{
				addonsComponent.SetupAddonsManager();
				this.AddonsManager = addonsComponent.AddonsManager;
				this.AddonsManager.RigRoot.name = "Model";
				if (this.GameTags != null)
				{
					// Tags gathered earlier are merged into the manager's list with
					// ErrorOnExistingExclusive, so conflicting exclusive tags are reported instead
					// of replaced.
					this.AddonsManager.GameTags.MergeRange(this.GameTags, GameTagAddMode.ErrorOnExistingExclusive);
				}
				this.GameTags = this.AddonsManager.GameTags;
			}
			else if (this.GameTags == null)
			{
				this.GameTags = new GameTagsList();
			}
			// Substance-tagged actors get their substance tag and a fresh Contribution starting at
			// zero; ProcessInstanceData can later replace it with saved totals.
			if (this.TacticalActorBaseDef.SubstanceTypeTag)
			{
				this.GameTags.MergeRange(Global.Enumerate<SubstanceTypeTagDef>(new SubstanceTypeTagDef[]
				{
					this.TacticalActorBaseDef.SubstanceTypeTag
				}), GameTagAddMode.ErrorOnExistingExclusive);
				this.Contribution = new TacticalContribution(this, 0, null);
			}
			// The def's own tags are merged last, again reporting exclusive conflicts.
			this.GameTags.MergeRange(this.TacticalActorBaseDef.GameTags, GameTagAddMode.ErrorOnExistingExclusive);
		}

		/// <summary>
		/// Uses the first Animator found on this object or its children, and adds root motion and
		/// animation event receiving to that animator's object.
		/// </summary>
		private void SetupAnimator()
		{
			this.Animator = base.GetComponentInChildren<Animator>();
			if (this.Animator != null)
			{
				this.Animator.gameObject.AddComponent<Base.Utils.Animations.RootMotion>();
				// Animation keeps running when off screen, but transform updates are skipped while
				// culled.
				this.Animator.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
				this.AnimEvents = this.Animator.gameObject.AddComponent<AnimEventReceiver>();
			}
		}

		protected virtual void SetupInitialItems()
		{
		}

		/// <summary>
		/// Each tactical item among the root addons is told the actor entered play, then the Health
		/// change handler is hooked up.
		/// </summary>
		protected virtual void SetupStats()
		{
			if (this.AddonsManager != null && this.AddonsManager.RootAddon != null)
			{
				foreach (Addon addon in this.AddonsManager.RootAddon)
				{
					TacticalItem tacticalItem = addon as TacticalItem;
					if (tacticalItem != null)
					{
						tacticalItem.OnActorEnterPlay();
					}
				}
			}
			// Subscribed once per PrepareEnterPlay; no matching unsubscribe appears in this class.
			this.Health.StatChangeEvent += this.OnHealthChange;
		}

		/// <summary>
		/// Death trigger: only while in play, only for value changes, and only on the crossing from
		/// alive to dead.
		/// </summary>
		private void OnHealthChange(BaseStat stat, StatChangeType change, float prevValue, float unclampedValue)
		{
			if (!base.InPlay)
			{
				return;
			}
			// Example: health going from 3 to 0 calls Die once; a later change from 0 to 0 does
			// not, because prevValue is already below 1e-5.
			if (change == StatChangeType.Value && prevValue >= 1E-05f && (float)stat.Value < 1E-05f)
			{
				this.Die();
			}
		}

		/// <summary>
		/// The level is told of the death before the DieAbility runs, both with the same report; an
		/// actor without a DieAbility would fail here.
		/// </summary>
		protected virtual void Die()
		{
			DeathReport deathReport = new DeathReport(this);
			this.TacticalLevel.ActorDied(deathReport);
			this.GetAbility<DieAbility>().Activate(deathReport);
		}

		/// <summary>
		/// Health is bounded to 0 to the def's Toughness and set to round with ceiling mode;
		/// ResetStatValues relies on this maximum.
		/// </summary>
		public virtual void UpdateStats()
		{
			this.Health.SetMin(0f, true);
			this.Health.SetMax((float)this.TacticalActorBaseDef.Toughness, true);
			this.Health.RoundingMode = StatRoundingMode.Ceil;
		}

		/// <summary>
		/// MissionParticipant is always overwritten, but the event and the level notification fire
		/// only when the faction object differs from the previous one.
		/// </summary>
		public virtual void SetFaction(TacticalFaction faction, TacMissionParticipant missionParticipant)
		{
			TacticalFaction tacticalFaction = this.TacticalFaction;
			this.TacticalFaction = faction;
			this.MissionParticipant = missionParticipant;
			if (tacticalFaction != faction)
			{
				ActorFactionChangedHandler factionChangedEvent = this.FactionChangedEvent;
				if (factionChangedEvent != null)
				{
					factionChangedEvent(tacticalFaction, faction);
				}
				this.TacticalLevel.ActorFactionChanged(this, tacticalFaction);
			}
		}

		public FactionRelation RelationTo(TacticalFaction faction)
		{
			return this.TacticalFaction.GetRelationTo(faction);
		}

		public FactionRelation RelationTo(TacticalActorBase other)
		{
			return this.RelationTo(other.TacticalFaction);
		}

		/// <summary>
		/// After the base move, the level is told of the move, and separately of a tile change when
		/// the grid-snapped position shifts.
		/// </summary>
		public override void SetTransform(Vector3 position, Quaternion rotation)
		{
			Vector3 oldPos = this.Pos;
			Quaternion oldRot = this.Rot;
			base.SetTransform(position, rotation);
			if (this.IsAlive && base.InPlay)
			{
				this.TacticalLevel.ActorMoved(this, oldPos, oldRot);
			}
			// _tilePos starts as NaN, so the first call always records a tile; later calls treat
			// positions within 0.1 as the same tile.
			Vector3 tilePos = this._tilePos;
			Vector3 newTilePos = TacticalMap.SnapXZToGrid(position);
			// The stored tile updates even for dead or out-of-play actors, but the level is only
			// notified for live in-play ones.
			if (tilePos.IsNaN() || !tilePos.Equals(newTilePos, 0.1f))
			{
				this._tilePos = newTilePos;
				if (this.IsAlive && base.InPlay)
				{
					this.TacticalLevel.ActorMovedInNewTile(this, tilePos, newTilePos);
				}
			}
		}

		public virtual void OnAbilityEnqueued(TacticalAbility ability)
		{
		}

		public virtual void OnSupportStructChanged()
		{
		}

		/// <summary>
		/// Idle abilities never count, nor the ignoreAbility passed in, and hurt reactions are
		/// skipped when ignoreReactions is true.
		/// </summary>
		public bool HasExecutingAbility(TacticalAbility ignoreAbility = null, bool ignoreReactions = false)
		{
			foreach (TacticalAbility tacticalAbility in this.ExecutingAbilities)
			{
				if (!(tacticalAbility is IdleAbility) && tacticalAbility != ignoreAbility && (!ignoreReactions || !(tacticalAbility is TacticalHurtReactionAbility)))
				{
					return true;
				}
			}
			return false;
		}

		public virtual void AddExecutingAbility(TacticalAbility ability)
		{
			this.ExecutingAbilities.Add(ability);
		}

		/// <summary>
		/// Removing from an empty list logs an error and returns; removing an ability that is not
		/// in a non-empty list is a silent no-op.
		/// </summary>
		public virtual void RemoveExecutingAbility(TacticalAbility ability)
		{
			if (!this.ExecutingAbilities.Any<TacticalAbility>())
			{
				Debug.LogError(string.Format("{0} is trying to remove executing ability {1} when there are no executing abilities!", this, ability), this);
				return;
			}
			this.ExecutingAbilities.Remove(ability);
		}

		public TacticalActorBase GetActor()
		{
			return this;
		}

		/// <summary>
		/// A whole actor is a top-level receiver with no parent, and all hit and area queries below
		/// resolve to the actor itself.
		/// </summary>
		public IDamageReceiver GetParent()
		{
			return null;
		}

		public StatusStat GetHealth()
		{
			return this.Health;
		}

		public virtual StatusStat GetArmor()
		{
			return null;
		}

		public virtual float GetAverageArmor()
		{
			return 0f;
		}

		public virtual float GetMinArmor()
		{
			return (float)this.GetArmor();
		}

		public virtual Transform GetAimPoint()
		{
			return base.transform;
		}

		public virtual IEnumerable<Transform> GetAimPoints()
		{
			return Global.Enumerate<Transform>(new Transform[]
			{
				this.GetAimPoint()
			});
		}

		public string GetSlotName()
		{
			return "";
		}

		public virtual DamageApplicationType GetApplicationType()
		{
			return DamageApplicationType.Actor;
		}

		public virtual DamagebleType GetDamageableType()
		{
			return DamagebleType.Actor;
		}

		/// <summary>
		/// Ignores the ray; any hit on this actor lands on the actor.
		/// </summary>
		public IDamageReceiver GetDamageReceiverForHit(Vector3 origin, Vector3 direction)
		{
			return this;
		}

		public IEnumerable<IDamageReceiver> GetDamageReceiversInSphere(Vector3 origin, float radius)
		{
			return Global.Enumerate<TacticalActorBase>(new TacticalActorBase[]
			{
				this
			});
		}

		public IEnumerable<IDamageReceiver> GetDamageReceiversInBounds(Bounds bounds)
		{
			return Global.Enumerate<TacticalActorBase>(new TacticalActorBase[]
			{
				this
			});
		}

		/// <summary>
		/// Dumps name, def, faction, raw and grid-snapped position, rotation, debug state, addons,
		/// executing abilities, statuses, tags and current animation, each line starting with
		/// prefix.
		/// </summary>
		public virtual void WriteDebugInfo(TextWriter writer, string prefix)
		{
			writer.WriteLine(prefix + "[" + base.GetType().Name + "]");
			writer.WriteLine(prefix + "  Name: " + base.name);
			writer.WriteLine(prefix + "  Def: " + this.TacticalActorBaseDef.name);
			writer.WriteLine(prefix + "  Faction: " + this.TacticalFaction.TacticalFactionDef.GetName());
			writer.WriteLine(string.Concat(new string[]
			{
				prefix,
				"  Pos: ",
				this.Pos.ToString(),
				" Snapped: ",
				TacticalMap.SnapXZToGrid(this.Pos).ToString()
			}));
			writer.WriteLine(string.Concat(new string[]
			{
				prefix,
				"  Rot: ",
				this.Rot.ToString(),
				" Euler: ",
				this.Rot.eulerAngles.ToString()
			}));
			if (!this._debugInfoState.IsNullOrEmpty())
			{
				writer.WriteLine(prefix + "  DebugState: " + this._debugInfoState);
			}
			if (this.AddonsManager != null && this.AddonsManager.RootAddon != null)
			{
				writer.Write(prefix + "  Addons: ");
				foreach (Addon addon in this.AddonsManager.RootAddon)
				{
					writer.Write(((addon != null) ? addon.AddonDef.name : null) + ", ");
				}
				writer.WriteLine();
			}
			writer.Write(prefix + "  Executing Abilities: ");
			foreach (TacticalAbility tacticalAbility in this.ExecutingAbilities)
			{
				writer.Write(string.Format("{0} ({1}), ", (tacticalAbility != null) ? tacticalAbility.AbilityDef.name : null, (tacticalAbility != null) ? tacticalAbility.Source : null));
			}
			writer.WriteLine();
			if (this.Status)
			{
				this.Status.WriteDebugInfo(writer, prefix);
			}
			if (this.GameTags != null)
			{
				writer.WriteLine(prefix + "  GameTags: " + string.Join(",", from t in this.GameTags
				select ((t != null) ? t.name : null)));
			}
			if (this.Animator != null)
			{
				AnimationClip currentAnim = Utils.GetCurrentAnim(this.Animator);
				if (currentAnim != null)
				{
					writer.WriteLine(prefix + "  CurrentAnimation: " + currentAnim.name);
				}
			}
		}

		/// <summary>
		/// Default true makes a base actor ignore any hit whose health damage is below its maximum
		/// health.
		/// </summary>
		protected virtual bool OnlyReceiveFullHealthDamage()
		{
			return true;
		}

		/// <summary>
		/// Returns false when nothing was applied (god mode, or the full-health rule) and true
		/// otherwise, including when the hit kills.
		/// </summary>
		protected virtual bool ApplyDamageInternal(DamageResult damageResult)
		{
			if (TacticalActor.ConsoleVar_GodMode)
			{
				return false;
			}
			if (DamageLogging.LogActorDamage)
			{
				Debug.Log(string.Format("Applying damage {0} HP + {1} ARM to actor \"{2}\". Previous: {3} HP, N/a ARM. Hit: {4}", new object[]
				{
					damageResult.HealthDamage,
					damageResult.ArmorDamage,
					base.name,
					this.Health.Value.EndValue,
					damageResult.ImpactHit.Point
				}), this);
			}
			// Example: with Max 10, a 9-damage hit returns false with no effect, while a 10-damage
			// hit goes through.
			if (this.OnlyReceiveFullHealthDamage() && damageResult.HealthDamage < (float)this.Health.Max)
			{
				return false;
			}
			TacticalActorBase sourceTacticalActorBase = TacUtil.GetSourceTacticalActorBase(damageResult.Source);
			// Firing slowdown is added once per actor: only if no existing scale has this actor as
			// source, the hit came from another actor, and this actor is alive.
			if (this.TacticalLevel.FiringSlowdownActive && this.TimingScale.ScaleApplications.All((TimingScaleCombiner.ScaleApplication sa) => sa.Source as TacticalActorBase != this) && sourceTacticalActorBase != null && sourceTacticalActorBase != this && this.IsAlive)
			{
				this.TimingScale.AddScale(this.TacticalLevel.FireTargetTimeScale, this);
				// Paired with OnFiringSlowdownActivatedEvent, which removes the scale and
				// unsubscribes on the next event.
				this.TacticalLevel.FiringSlowdownActivatedEvent += this.OnFiringSlowdownActivatedEvent;
			}
			this.LastDamageType = damageResult.DamageTypeDef;
			this.LastDamageSource = damageResult.Source;
			this.CurrentDamageForce = damageResult.ImpactForce;
			// Health actually lost is capped by current health, e.g. 3 health and a 10-damage hit
			// credits 3 to this actor's contribution.
			float healthTaken = Mathf.Min((float)this.Health, damageResult.HealthDamage);
			this.Health.Subtract(damageResult.HealthDamage);
			// The impact force is visible only during the Subtract call, so health change handlers
			// (including the death path) can read it.
			this.CurrentDamageForce = Vector3.zero;
			if (sourceTacticalActorBase != null && sourceTacticalActorBase.Contribution != null)
			{
				sourceTacticalActorBase.Contribution.AddForDealingDamage(ref damageResult, this);
			}
			this.TacticalFaction.AIBlackboard.TryIncreaseActorAggroOnDamageDealt(sourceTacticalActorBase, this, ref damageResult);
			TacticalContribution contribution = this.Contribution;
			if (contribution != null)
			{
				contribution.AddForTakingDamage(healthTaken, sourceTacticalActorBase);
			}
			// Damage notification shows for any non-zero health damage, and also for a zero-damage
			// hit that carries no stat modifications and no statuses.
			if (!damageResult.HealthDamage.IsZero(1E-05f))
			{
				this.TacticalActorViewBase.ShowNotification("Damage", new object[]
				{
					damageResult
				});
			}
			else if (damageResult.StatModifications == null && damageResult.ApplyStatuses == null)
			{
				this.TacticalActorViewBase.ShowNotification("Damage", new object[]
				{
					damageResult
				});
			}
			// A negative stun value shows as resisted; a positive one shows as stun damage with
			// its value.
			if (!damageResult.StunValue.IsZero(1E-05f))
			{
				if (damageResult.StunValue < 0f)
				{
					this.TacticalActorViewBase.ShowNotification("Resisted", Array.Empty<object>());
				}
				else
				{
					this.TacticalActorViewBase.ShowNotification("StunDamage", new object[]
					{
						damageResult.StunValue
					});
				}
			}
			// A killing hit stops here, so its stat modifications and statuses are never applied
			// to the dead actor.
			if (this.IsDead)
			{
				return true;
			}
			if (damageResult.StatModifications != null)
			{
				using (IEnumerator<StatModification> enumerator = damageResult.StatModifications.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						StatModification statModification = enumerator.Current;
						if (DamageLogging.LogActorDamage)
						{
							Debug.Log(string.Format("Applying StatModification {0} of type {1} with value {2} to actor \"{3}\".", new object[]
							{
								statModification.StatName,
								statModification.Modification,
								statModification.Value,
								base.name
							}), this);
						}
						this.Status.AddStatModification(statModification);
					}
				}
			}
			if (damageResult.ApplyStatuses != null)
			{
				using (IEnumerator<StatusApplication> enumerator2 = damageResult.ApplyStatuses.GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						StatusApplication statusApplication = enumerator2.Current;
						if (DamageLogging.LogActorDamage)
						{
							Debug.Log(string.Format("Applying status {0} to actor \"{1}\".", statusApplication.StatusDef, base.name), this);
						}
						// Each status is freshly instantiated from its def, given the
						// application's source and target, and TacStatus instances also get the
						// application's value.
						Status status = Repo.Instantiate<Status>(statusApplication.StatusDef, null, null, null, false);
						status.Source = statusApplication.StatusSource;
						status.Target = statusApplication.StatusTarget;
						if (status is TacStatus)
						{
							((TacStatus)status).SetValue(statusApplication.Value);
						}
						this.Status.ApplyStatus(status);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Public entry point: dead actors ignore further damage, and the applied or ignored result
		/// of ApplyDamageInternal is discarded.
		/// </summary>
		public void ApplyDamage(DamageResult damageResult)
		{
			if (this.IsDead)
			{
				return;
			}
			this.ApplyDamageInternal(damageResult);
		}

		/// <summary>
		/// The activated flag is not read; any firing slowdown event clears this actor's slowdown
		/// scale and detaches the handler.
		/// </summary>
		protected void OnFiringSlowdownActivatedEvent(bool activated)
		{
			this.TimingScale.RemoveScale(this.TacticalLevel.FireTargetTimeScale, this);
			this.TacticalLevel.FiringSlowdownActivatedEvent -= this.OnFiringSlowdownActivatedEvent;
		}

		protected virtual void ResetStatValues()
		{
			this.Health.SetToMax();
		}

		/// <summary>
		/// Product of all incoming multipliers for the damage type, starting from 1, e.g. 0.5 and 2
		/// give 1.0 and no multipliers give 1.
		/// </summary>
		public float GetDamageMultiplierFor(DamageTypeBaseEffectDef damageType, object source = null)
		{
			float totalMultiplier = 1f;
			foreach (IDamageMultiplier damageMultiplier in this.GetDamageMultipliers(DamageMultiplierType.Incoming, damageType))
			{
				totalMultiplier *= damageMultiplier.GetMultiplier(source, this);
			}
			return totalMultiplier;
		}

		/// <summary>
		/// Candidates are the actor's abilities plus its statuses that implement IDamageMultiplier;
		/// a null damageType skips the type filter, and the type flag must include multiplierType.
		/// </summary>
		public IEnumerable<IDamageMultiplier> GetDamageMultipliers(DamageMultiplierType multiplierType, DamageTypeBaseEffectDef damageType = null)
		{
			IEnumerable<IDamageMultiplier> multipliers = this.GetAbilities<TacticalAbility>().OfType<IDamageMultiplier>();
			if (this.Status != null && this.Status.Statuses.Count > 0)
			{
				multipliers = multipliers.Concat(this.Status.Statuses.OfType<IDamageMultiplier>());
			}
			foreach (IDamageMultiplier multiplier in multipliers)
			{
				if (!(damageType != null) || multiplier.AffectsDamageType(damageType))
				{
					if (multiplier.MultiplierType.HasFlag(multiplierType))
					{
						yield return multiplier;
					}
				}
			}
		}

		/// <summary>
		/// Immunity means the combined multiplier is within 0.01 of zero.
		/// </summary>
		public bool IsImmuneTo(DamageTypeBaseEffectDef damageTypeDef, object source = null)
		{
			return this.GetDamageMultiplierFor(damageTypeDef, source).Equals(0f, 0.01f);
		}

		/// <summary>
		/// Immune to a status when any StatusImmunityAbility reports that exact def.
		/// </summary>
		public bool IsImmuneTo(StatusDef statusDef)
		{
			return this.GetAbilities<StatusImmunityAbility>().FirstOrDefault((StatusImmunityAbility a) => a.GetImmuneToStatusDef() == statusDef) != null;
		}

		/// <summary>
		/// Sums the values of every resistance status affecting the given damage-over-time def;
		/// zero when there are no statuses.
		/// </summary>
		public float GetDamageOverTimeStatusResistance(TacStatusDef dotStatusDef)
		{
			float resistance = 0f;
			if (this.Status == null || this.Status.Statuses.Count == 0)
			{
				return resistance;
			}
			foreach (DamageOverTimeResistanceStatus damageOverTimeResistanceStatus in this.Status.GetStatuses<DamageOverTimeResistanceStatus>())
			{
				if (damageOverTimeResistanceStatus.AffectsStatus(dotStatusDef))
				{
					resistance += damageOverTimeResistanceStatus.Value;
				}
			}
			return resistance;
		}

		public bool CanAct()
		{
			TacticalAbility tacticalAbility;
			return this.CanAct(out tacticalAbility);
		}

		/// <summary>
		/// Returns on the first active ability that counts for end of turn and is enabled when
		/// equipment not being selected is ignored, passing it out.
		/// </summary>
		public bool CanAct(out TacticalAbility enabledAbility)
		{
			enabledAbility = null;
			foreach (TacticalAbility tacticalAbility in this.GetAbilities<TacticalAbility>())
			{
				if (tacticalAbility.ActiveAbility && !tacticalAbility.IgnoredForEndOfCharTurn)
				{
					IgnoredAbilityDisabledStatesFilter ignoredStates = IgnoredAbilityDisabledStatesFilter.IgnoreEquipmentNotSelected;
					if (tacticalAbility.IsEnabled(ignoredStates))
					{
						enabledAbility = tacticalAbility;
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Replaces the default action clip in the animator overrides with the ability's simple
		/// anim action clip, then applies the overrides.
		/// </summary>
		public void OverrideDefaultActionAnimationClip(TacticalAbility ability)
		{
			TacActorSimpleAbilityAnimActionDef animAction = this.ActorAnimActions.GetAnimAction<TacActorSimpleAbilityAnimActionDef>(ability);
			this.AnimatorOverrides[this.ActorAnimActions.TacActorAnimActionsDef.DefaultActionClip] = animAction.Clip;
			this.AnimatorOverrides.ApplyOverrides();
		}

		/// <summary>
		/// The navigation component's tolerance wins when present.
		/// </summary>
		protected override float GetValidPositionDelta()
		{
			if (this.NavigationComponent != null)
			{
				return this.NavigationComponent.ValidPositionDelta();
			}
			return base.GetValidPositionDelta();
		}

		/// <summary>
		/// Predicts death from the current poison, bleed and fire statuses looked up by name; fire
		/// is reduced by minimum armor and never goes negative.
		/// </summary>
		public bool IsDeadNextTurn()
		{
			if (this.Status == null)
			{
				return false;
			}
			int poisonDamage = 0;
			int bleedDamage = 0;
			int fireDamage = 0;
			DamageOverTimeStatus damageOverTimeStatus = this.Status.GetStatusByName("Poison") as DamageOverTimeStatus;
			poisonDamage = ((damageOverTimeStatus != null) ? damageOverTimeStatus.IntValue : 0);
			BleedStatus bleedStatus = this.Status.GetStatusByName("Bleed") as BleedStatus;
			bleedDamage = (int)((bleedStatus != null) ? bleedStatus.Value : 0f);
			FireStatus fireStatus = this.Status.GetStatusByName("Fire") as FireStatus;
			fireDamage = (int)((fireStatus != null) ? fireStatus.Value : 0f);
			// Example: health 10, poison 3, bleed 2, fire 6, min armor 2 gives 10 - 3 - 2 - 4 = 1,
			// so not dead; reaching exactly 0 counts as dead.
			return (float)this.Health - poisonDamage - bleedDamage - Mathf.Max(0f, fireDamage - this.GetMinArmor()) <= 0f;
		}

		/// <summary>
		/// During a transition the next state is checked instead of the current one, and only its
		/// "Action" tag matters, on layer 0.
		/// </summary>
		public bool IsInActionAnimState()
		{
			return !(this.Animator == null) && (Utils.ShouldUseNextAnimatorState(this.Animator) ? this.Animator.GetNextAnimatorStateInfo(0) : this.Animator.GetCurrentAnimatorStateInfo(0)).IsTag("Action");
		}

		/// <summary>
		/// Compares the animator's TravelType integer parameter with 4; no animator means false.
		/// </summary>
		public bool IsInFallingAnimState()
		{
			return !(this.Animator == null) && this.Animator.GetInteger("TravelType") == 4;
		}

		/// <summary>
		/// First match wins: a status-dependent template whose status is present, then a
		/// class-dependent template whose class tag is present, then the def's default template.
		/// </summary>
		public AIActionsTemplateDef ActionsTemplateDef
		{
			get
			{
				if (this.AIActor == null)
				{
					return null;
				}
				foreach (TacAIActorDef.StatusDependentTemplate statusDependentTemplate in this.AIActor.TacAIActorDef.StatusDependentTemplates)
				{
					if (this.AIActor.TacticalActor.Status.GetStatusByName(statusDependentTemplate.StatusDef.EffectName) != null)
					{
						return statusDependentTemplate.TemplateDef;
					}
				}
				foreach (TacAIActorDef.ClassDependentTemplate classDependentTemplate in this.AIActor.TacAIActorDef.ClassDependentTemplates)
				{
					if (this.AIActor.TacticalActor.GameTags.Contains(classDependentTemplate.ClassTagDef))
					{
						return classDependentTemplate.TemplateDef;
					}
				}
				return this.AIActor.TacAIActorDef.AIActionsTemplateDef;
			}
		}

		public bool CanExecuteAiActions()
		{
			return !this.IsDead && this.CanAct();
		}

		/// <summary>
		/// Skipped for dead, gooed or mounted actors; movers get their nav obstacle disabled before
		/// the AI actor evaluates.
		/// </summary>
		public IEnumerator<NextUpdate> BeforeEvaluation()
		{
			if (!this.IsDead && this.Status.GetStatus<GooedStatus>() == null && this.Status.GetStatus<MountedStatus>() == null)
			{
				if (this.GetAbilities<MoveAbility>().Any<MoveAbility>())
				{
					yield return this.Timing.Call(this.NavigationComponent.NavObstacleEnable(false), null);
				}
				this.AIActor.BeforeEvaluation();
			}
			yield break;
		}

		/// <summary>
		/// Under the same conditions, the nav obstacle is restored to the navigation component's
		/// ShouldCarveNavMesh setting before the AI actor finishes.
		/// </summary>
		public IEnumerator<NextUpdate> AfterEvaluation()
		{
			if (!this.IsDead && this.Status.GetStatus<GooedStatus>() == null && this.Status.GetStatus<MountedStatus>() == null)
			{
				yield return this.Timing.Call(this.NavigationComponent.NavObstacleEnable(this.NavigationComponent.ShouldCarveNavMesh), null);
				this.AIActor.AfterEvaluation();
			}
			yield break;
		}

		/// <summary>
		/// Set together with the faction in SetFaction and saved in RecordInstanceData.
		/// </summary>
		public TacMissionParticipant MissionParticipant;

		/// <summary>
		/// Bounds come from UpdateStats and the fill from ResetStatValues; dropping below 1e-5
		/// while in play triggers Die.
		/// </summary>
		public readonly StatusStat Health = new StatusStat();

		/// <summary>
		/// Maintained by AddExecutingAbility and RemoveExecutingAbility and read by
		/// HasExecutingAbility and debug output.
		/// </summary>
		public readonly List<TacticalAbility> ExecutingAbilities = new List<TacticalAbility>();

		/// <summary>
		/// Tags present before the saved extra tags were merged; null until ProcessInstanceData
		/// runs.
		/// </summary>
		private List<GameTagDef> __staticActorTags;

		private TacAIActor _aiActor;

		private LocalizedTextBind _overrideName;

		private string _debugInfoState;

		/// <summary>
		/// NaN marks that no tile has been recorded yet, forcing the first SetTransform to store
		/// one.
		/// </summary>
		private Vector3 _tilePos = Utl.Vector3NaN;

		/// <summary>
		/// Filled by UpdateClassViewElementDefs and exposed through ClassViewElementDefs.
		/// </summary>
		private readonly List<ViewElementDef> _classViewElementDefs = new List<ViewElementDef>();

		/// <summary>
		/// Receives the previous faction first and the new faction second.
		/// </summary>
		public delegate void ActorFactionChangedHandler(TacticalFaction oldFaction, TacticalFaction newFaction);
	}
}
