/*
 * Tracks one research project for one faction as it moves through the states Hidden, Revealed,
 * Unlocked and Completed, driven by nested trees of requirements. Init builds reward, cost and
 * requirement instances from the ResearchDef, and restores saved requirement progress when
 * serialized data is present. InitializeRequirements then hooks each requirement to
 * Req_OnCompleted, which re-evaluates the tree and advances State. Each state step runs Reveal,
 * Unlock or Complete in turn, firing events, detaching requirements, copying progress from pact
 * factions and granting rewards. OnPreSerialize writes requirement progress back into the lists
 * that SetupRequirements reads on the next Init.
 */
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities.Research.Cost;
using PhoenixPoint.Geoscape.Entities.Research.Requirement;
using PhoenixPoint.Geoscape.Entities.Research.Reward;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using Base;
using Base.Core;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Research;

[SerializeType]
public class ResearchElement
{
	/// <summary>
	/// Backing field for State. Writes should go through State so that the transition handlers run;
	/// assigning this field directly skips them.
	/// </summary>
	[SerializeMember]
	private ResearchState _state;

	[SerializeMember]
	public readonly string ResearchID;

	/// <summary>
	/// Accumulated research points, measured against ResearchCost. Complete sets it to the full
	/// cost, and OnUnlock may overwrite it with a pact faction's progress.
	/// </summary>
	[SerializeMember]
	public float ResearchProgress;

	/// <summary>
	/// Runtime requirement tree that must be satisfied to move from Hidden to Revealed. It is built
	/// by SetupRequirements during Init and stays null before that.
	/// </summary>
	private ReseachRequirementContainer _revealRequirements;

	/// <summary>
	/// Runtime requirement tree that must be satisfied to move from Revealed to Unlocked.
	/// </summary>
	private ReseachRequirementContainer _unlockRequirements;

	[SerializeMember]
	public bool IsInProgress { get; private set; }

	public ResearchDef ResearchDef { get; private set; }

	public ResearchReward[] Rewards { get; private set; }

	public ResearchCost[] Costs { get; private set; }

	public DiplomacyRelation[] DiplomacyShift => ResearchDef.DiplomacyShift;

	public int ResearchCost => ResearchDef.ResearchCost;

	public bool IsCompleted => State == ResearchState.Completed;

	public bool IsHidden => State == ResearchState.Hidden;

	public bool IsRevealed => State == ResearchState.Revealed;

	public bool IsUnlocked => State == ResearchState.Unlocked;

	/// <summary>
	/// Fraction of the cost that has been researched, clamped to 0..1. For example, 150 points on a
	/// cost of 300 gives 0.5, and 450 points gives 1.
	/// </summary>
	public float Progress01 => Mathf.Clamp01(ResearchProgress / ResearchCost);

	public IEnumerable<ResearchElement> UnlocksResearches => GetNextResearches();

	public IEnumerable<ManufactureResearchRewardDef> ManufactureRewards => from t in Rewards.OfType<ManufactureResearchReward>()
		select t.BaseDef as ManufactureResearchRewardDef;

	public IEnumerable<ResearchReward> FactionEffectRewards => Rewards.Where((ResearchReward t) => t.IsEffectReward);

	public bool HasUnlockCounterRequirements => GetUnlockRequirements().Any((ResearchRequirement c) => c.IsCounterRequirement);

	/// <summary>
	/// Saved progress for each reveal requirement, filled by OnPreSerialize. Once loaded, it is
	/// matched back by def name in SetupRequirements.
	/// </summary>
	[SerializeMember]
	private List<ResearchRequirement.InstanceData> _serializableRevealRequirementsData;

	[SerializeMember]
	private List<ResearchRequirement.InstanceData> _serializableUnlockRequirementsData;

	public ResearchState State
	{
		get
		{
			return _state;
		}
		// Records the previous value before the write so that OnStateChanged can run every
		// intermediate transition between the old and new state.
		set
		{
			ResearchState state = _state;
			_state = value;
			OnStateChanged(state, _state);
		}
	}

	public GeoFaction Faction { get; private set; }

	public event ResearchEventHandler OnRevealed;

	public event ResearchEventHandler OnAvailableForResearch;

	public event ResearchEventHandler OnCompleted;

	public event ReserachRequirementEventHandler OnRequirementProgress;

	public ResearchElement(ResearchDef def)
	{
		ResearchID = def.Id;
	}

	private ResearchElement()
	{
	}

	/// <summary>
	/// Must run before any requirement, cost or reward member is used, because they are all built
	/// here. Requirements are built last so that saved instance data is applied to fresh instances.
	/// </summary>
	public void Init(GeoFaction faction, ResearchDef researchDef)
	{
		Faction = faction;
		ResearchDef = researchDef;
		SetupRewards();
		SetupCosts();
		SetupInitialRequirements();
	}

	public IEnumerable<ResearchRequirement> GetResearchRequirements()
	{
		return GetRevealRequirements().Concat(GetUnlockRequirements());
	}

	public IEnumerable<ResearchRequirement> GetRevealRequirements()
	{
		// Flattens every op container's requirements into one sequence. It yields null, not an
		// empty sequence, if Init has not run.
		return _revealRequirements?.Container.SelectMany((ReseachRequirementOpContainer r) => r.Requirements);
	}

	public IEnumerable<ResearchRequirement> GetUnlockRequirements()
	{
		return _unlockRequirements?.Container.SelectMany((ReseachRequirementOpContainer r) => r.Requirements);
	}

	public bool IsAvailableToFaction(GeoFaction faction)
	{
		return ResearchDef.IsAvailableToFaction(faction.Def);
	}

	/// <summary>
	/// Builds the reveal and unlock trees, each with its own saved data list. The lists are null on
	/// a fresh element, so no progress is restored.
	/// </summary>
	private void SetupInitialRequirements()
	{
		SetupRequirements(ResearchDef.RevealRequirements, ref _revealRequirements, _serializableRevealRequirementsData);
		SetupRequirements(ResearchDef.UnlockRequirements, ref _unlockRequirements, _serializableUnlockRequirementsData);
	}

	/// <summary>
	/// Detaches Req_OnCompleted from every requirement in both trees. Unlock counter requirements
	/// also lose the progress relay. It returns early when the unlock tree has no containers.
	/// </summary>
	public void Uninitialize()
	{
		if (_revealRequirements.Container != null)
		{
			foreach (ResearchRequirement revealRequirement in _revealRequirements.Container.SelectMany((ReseachRequirementOpContainer c) => c.Requirements))
			{
				revealRequirement.Uninitialize(Req_OnCompleted);
			}
		}
		if (_unlockRequirements.Container == null)
		{
			return;
		}
		foreach (ResearchRequirement unlockRequirement in _unlockRequirements.Container.SelectMany((ReseachRequirementOpContainer c) => c.Requirements))
		{
			unlockRequirement.Uninitialize(Req_OnCompleted);
			if (unlockRequirement.IsCounterRequirement)
			{
				unlockRequirement.ProgressChanged -= Requirement_ProgressChanged;
			}
		}
	}

	/// <summary>
	/// Costs are notified only on the first call. Later calls while already in progress just keep
	/// IsInProgress set.
	/// </summary>
	public void BeginResearching()
	{
		if (!IsInProgress)
		{
			ResearchCost[] costs = Costs;
			foreach (ResearchCost researchCost in costs)
			{
				researchCost.OnResearchStarted(this);
			}
		}
		IsInProgress = true;
	}

	/// <summary>
	/// Only Unlocked research qualifies. An element already in progress skips the affordability
	/// check; otherwise every cost must be affordable by the owning faction.
	/// </summary>
	public bool CanResearch()
	{
		if (State != ResearchState.Unlocked)
		{
			return false;
		}
		if (IsInProgress)
		{
			return true;
		}
		return Costs.All((ResearchCost t) => t.CanAfford(Faction));
	}

	/// <summary>
	/// Reveal requirements are matched to their defs by name and are only active while the element
	/// is still Hidden.
	/// </summary>
	public void InitializeRequirements(IEnumerable<ResearchRequirementDef> requirements)
	{
		foreach (ResearchRequirement req in GetRevealRequirements())
		{
			ResearchRequirementDef requirementDef = requirements.FirstOrDefault((ResearchRequirementDef r) => r.name == req.ResearchRequirementDefName);
			req.Initialize(requirementDef, Faction, Req_OnCompleted, State == ResearchState.Hidden);
		}
		InitializeUnlockRequirements(requirements);
	}

	/// <summary>
	/// Unlock requirements are active once Revealed, or earlier when their def is retroactive.
	/// Counter requirements also forward progress changes through OnRequirementProgress.
	/// </summary>
	private void InitializeUnlockRequirements(IEnumerable<ResearchRequirementDef> requirements)
	{
		foreach (ResearchRequirement req in GetUnlockRequirements())
		{
			ResearchRequirementDef resDef = requirements.FirstOrDefault((ResearchRequirementDef r) => r.name == req.ResearchRequirementDefName);
			bool isActive = State == ResearchState.Revealed || resDef.IsRetroactive;
			req.Initialize(resDef, Faction, Req_OnCompleted, isActive);
			if (req.IsCounterRequirement)
			{
				req.ProgressChanged += Requirement_ProgressChanged;
			}
		}
	}

	/// <summary>
	/// Applies the state configured for this faction in the def. When that state is Completed,
	/// progress is first set to the full cost, so Complete and the progress bar both see a finished
	/// project.
	/// </summary>
	public void SetInitialFactionState()
	{
		ResearchDef.InitialResearchState initialResearchState = ResearchDef.InitialStates.FirstOrDefault((ResearchDef.InitialResearchState r) => r.Faction == Faction.Def);
		if (initialResearchState.State == ResearchState.Completed)
		{
			ResearchProgress = ResearchDef.ResearchCost;
		}
		State = initialResearchState.State;
	}

	/// <summary>
	/// Keeps only the reward defs that list no factions or that include this faction's def, and
	/// instantiates them in def order.
	/// </summary>
	private void SetupRewards()
	{
		List<ResearchRewardDef> rewardDefs = ResearchDef.Unlocks.Where((ResearchRewardDef r) => r.ValidForFactions.Count == 0 || r.ValidForFactions.Contains(Faction.Def)).ToList();
		Rewards = new ResearchReward[rewardDefs.Count];
		for (int i = 0; i < rewardDefs.Count; i++)
		{
			Rewards[i] = rewardDefs[i].Instantiate();
		}
	}

	/// <summary>
	/// Detaches all requirement handlers, then asks the faction's research manager to hide this
	/// element.
	/// </summary>
	public void Invalidate()
	{
		Uninitialize();
		Faction.Research.HideResearch(this);
	}

	private void SetupCosts()
	{
		Costs = new ResearchCost[ResearchDef.Costs.Length];
		for (int i = 0; i < ResearchDef.Costs.Length; i++)
		{
			ResearchCostDef researchCostDef = ResearchDef.Costs[i];
			Costs[i] = researchCostDef.Instantiate();
		}
	}

	/// <summary>
	/// Mirrors the def tree level by level: an outer container holding op containers, each holding
	/// requirement instances with the same operations. When saved data is given, each requirement
	/// looks up its entry by def name and restores that progress.
	/// </summary>
	private void SetupRequirements(ReseachRequirementDefContainer def, ref ReseachRequirementContainer research, List<ResearchRequirement.InstanceData> instance = null)
	{
		research = new ReseachRequirementContainer
		{
			Operation = def.Operation,
			Container = new ReseachRequirementOpContainer[def.Container.Length]
		};
		for (int i = 0; i < research.Container.Length; i++)
		{
			ReseachRequirementDefOpContainer reseachRequirementDefOpContainer = def.Container[i];
			ReseachRequirementOpContainer reseachRequirementOpContainer = new ReseachRequirementOpContainer
			{
				Operation = reseachRequirementDefOpContainer.Operation,
				Requirements = new ResearchRequirement[reseachRequirementDefOpContainer.Requirements.Length]
			};
			for (int j = 0; j < reseachRequirementOpContainer.Requirements.Length; j++)
			{
				ResearchRequirementDef reqDef = reseachRequirementDefOpContainer.Requirements[j];
				ResearchRequirement researchRequirement = reqDef.Instantiate();
				if (instance != null)
				{
					ResearchRequirement.InstanceData instanceData = instance.FirstOrDefault((ResearchRequirement.InstanceData r) => r.ResearchRequirementDefName == reqDef.name);
					if (instance != null)
					{
						researchRequirement.ProcessInstanceData(instanceData);
					}
				}
				reseachRequirementOpContainer.Requirements[j] = researchRequirement;
			}
			research.Container[i] = reseachRequirementOpContainer;
		}
	}

	private void Requirement_ProgressChanged(ResearchRequirement requirement)
	{
		this.OnRequirementProgress?.Invoke(this, requirement);
	}

	/// <summary>
	/// Fired by any single requirement when it finishes. It re-evaluates the whole tree for the
	/// current state and then unhooks that requirement so it cannot fire again.
	/// </summary>
	private void Req_OnCompleted(ResearchRequirement req)
	{
		CheckRequirements();
		req.Uninitialize(Req_OnCompleted);
	}

	/// <summary>
	/// Relies on the enum order Hidden &lt; Revealed &lt; Unlocked &lt; Completed and runs each
	/// step after the old state up to the new one. For example, Hidden to Completed calls Reveal,
	/// Unlock and Complete in that order. Moving to an earlier state runs nothing.
	/// </summary>
	private void OnStateChanged(ResearchState previousState, ResearchState currentState)
	{
		if (previousState == currentState)
		{
			return;
		}
		for (ResearchState researchState = previousState + 1; researchState <= currentState; researchState++)
		{
			switch (researchState)
			{
			case ResearchState.Revealed:
				Reveal();
				break;
			case ResearchState.Unlocked:
				Unlock();
				break;
			case ResearchState.Completed:
				Complete();
				break;
			}
		}
	}

	/// <summary>
	/// Only Hidden and Revealed can advance here. A Hidden element whose reveal tree completes
	/// becomes Revealed, which may cascade further through Reveal.
	/// </summary>
	private void CheckRequirements(bool testRetroactive = false)
	{
		switch (State)
		{
		case ResearchState.Hidden:
			if (CheckRequirements(_revealRequirements))
			{
				State = ResearchState.Revealed;
			}
			break;
		case ResearchState.Revealed:
			if (testRetroactive && CheckRequirements(_revealRequirements))
			{
				State = ResearchState.Hidden;
			}
			else if (CheckRequirements(_unlockRequirements))
			{
				State = ResearchState.Unlocked;
			}
			break;
		}
	}

	/// <summary>
	/// A missing tree counts as satisfied, so a research with no requirements of that kind passes
	/// immediately.
	/// </summary>
	private bool CheckRequirements(ReseachRequirementContainer requirements)
	{
		if (requirements == null)
		{
			return true;
		}
		return requirements.IsComplete();
	}

	/// <summary>
	/// Like CheckRequirements, but it treats the given requirements as already completed, which
	/// lets callers ask what would happen if they were met.
	/// </summary>
	private bool CheckRequirementsIfCondition(ReseachRequirementContainer requirements, IEnumerable<ResearchRequirement> completedReq)
	{
		if (requirements == null)
		{
			return true;
		}
		return requirements.IsCompleteIf(completedReq);
	}

	private void UninitRequirements(ReseachRequirementContainer requirementContainer)
	{
		foreach (ReseachRequirementOpContainer opContainer in requirementContainer.Container)
		{
			foreach (ResearchRequirement r in opContainer.Requirements)
			{
				r.Uninitialize(Req_OnCompleted);
			}
		}
	}

	/// <summary>
	/// For each diplomacy shift in the def, finds the level faction whose def matches and changes
	/// its diplomacy toward this faction by the shift's maximum value.
	/// </summary>
	private void RewardReputation()
	{
		GeoLevelController levelController = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
		DiplomacyRelation[] diplomacyShift = DiplomacyShift;
		foreach (DiplomacyRelation shift in diplomacyShift)
		{
			GeoFaction geoFaction = levelController.Factions.FirstOrDefault((GeoFaction f) => f.Def == shift.WithFaction);
			geoFaction.Diplomacy.ModifyDiplomacy(Faction, shift.FactionDiplomacy.Max);
		}
	}

	private void ApplyRewards()
	{
		ResearchReward[] rewards = Rewards;
		foreach (ResearchReward researchReward in rewards)
		{
			Debug.Log(ResearchDef.name + " rewarded " + researchReward.BaseDef.name);
			researchReward.GiveReward(Faction);
		}
	}

	/// <summary>
	/// After raising the event and detaching the reveal requirements, it checks the unlock tree
	/// only if the element is still Revealed. During a multi-step jump such as Hidden to Completed,
	/// _state already holds the final value, so it returns early. An unlock tree that is already
	/// satisfied moves straight on to Unlocked.
	/// </summary>
	private void Reveal()
	{
		this.OnRevealed?.Invoke(this);
		if (Research.AllowDebugging)
		{
			Debug.Log("RESEARCH: Revealed " + ResearchDef.name + " for " + Faction.Def.name);
		}
		UninitRequirements(_revealRequirements);
		if (_state != ResearchState.Revealed)
		{
			return;
		}
		if (CheckRequirements(_unlockRequirements))
		{
			State = ResearchState.Unlocked;
			return;
		}
		InitializeUnlockRequirements(ResearchDef.RequirementsDefs);
	}

	/// <summary>
	/// Detaches the unlock requirements because they have no further effect once Unlocked. OnUnlock
	/// then syncs progress.
	/// </summary>
	private void Unlock()
	{
		if (Research.AllowDebugging)
		{
			Debug.Log("RESEARCH: Unlocked " + ResearchDef.name + " for " + Faction.Def.name);
		}
		this.OnAvailableForResearch?.Invoke(this);
		UninitRequirements(_unlockRequirements);
		OnUnlock();
	}

	/// <summary>
	/// Copies ResearchProgress from the same research in every faction at Pact level or above. When
	/// several of them have it, the last one enumerated wins.
	/// </summary>
	private void OnUnlock()
	{
		IEnumerable<GeoFaction> factionsWithMinDiplomacyState = Faction.GetFactionsWithMinDiplomacyState(PartyDiplomacyState.Pact);
		ResearchElement research;
		foreach (GeoFaction pactFaction in factionsWithMinDiplomacyState)
		{
			research = UnityUtil.GetEnumerator(pactFaction.Research?.AllResearchesArray).FirstOrDefault((ResearchElement t) => t.ResearchDef == ResearchDef);
			if (research != null)
			{
				ResearchProgress = research.ResearchProgress;
			}
		}
	}

	/// <summary>
	/// Reverts only Completed research. It resets State to this faction's initial state and removes
	/// every reward granted on completion. Because the target state is earlier, OnStateChanged runs
	/// no transition handlers.
	/// </summary>
	internal void Lock()
	{
		if (State != ResearchState.Completed)
		{
			return;
		}
		SetInitialFactionState();
		ResearchReward[] rewards = Rewards;
		foreach (ResearchReward researchReward in rewards)
		{
			researchReward.RemoveReward(Faction);
		}
	}

	/// <summary>
	/// The order matters here. Progress is filled first, then reputation, rewards and resources are
	/// granted, and listeners are notified before the requirement handlers are finally detached.
	/// </summary>
	private void Complete()
	{
		if (Research.AllowDebugging)
		{
			Debug.Log("RESEARCH: Completed " + ResearchDef.name + " for " + Faction.Def.name);
		}
		ResearchProgress = ResearchCost;
		RewardReputation();
		ApplyRewards();
		Faction.Wallet.Give(ResearchDef.Resources, OperationReason.Research);
		this.OnCompleted?.Invoke(this);
		Uninitialize();
	}

	/// <summary>
	/// Collects the faction's non-completed researches that completing this one would advance.
	/// These are Revealed or Unlocked elements that have moved past their initial state, and whose
	/// unlock tree would pass if the unlock requirements pointing at this research counted as done.
	/// When no unlock requirement points here, the reveal tree is also tested: it must pass when
	/// counting this research, or be empty.
	/// </summary>
	private IEnumerable<ResearchElement> GetNextResearches()
	{
		List<ResearchElement> nextResearches = new List<ResearchElement>();
		foreach (ResearchElement noncompleted in Faction.Research.Noncompleted)
		{
			bool revealConditionMet = false;
			if (noncompleted.State > ResearchState.Hidden)
			{
				IEnumerable<ResearchRequirement> revealRequirements = noncompleted.GetRevealRequirements();
				IEnumerable<ExistingResearchRequirement> revealRequirementsOnThis = revealRequirements.OfType<ExistingResearchRequirement>().Where((ExistingResearchRequirement p) => ((ExistingResearchRequirementDef)p.RequirementDef).Research == ResearchDef);
				if (revealRequirementsOnThis.Any())
				{
					if (noncompleted.CheckRequirementsIfCondition(noncompleted._revealRequirements, revealRequirementsOnThis))
					{
						revealConditionMet = true;
					}
				}
				else if (!revealRequirements.Any())
				{
					revealConditionMet = true;
				}
			}
			if (noncompleted.State != ResearchState.Revealed && noncompleted.State != ResearchState.Unlocked)
			{
				continue;
			}
			// Skips elements still sitting in the state the def starts them in for this faction,
			// since this research did not move them there.
			if (noncompleted.State == noncompleted.ResearchDef.InitialStates.FirstOrDefault((ResearchDef.InitialResearchState r) => r.Faction == Faction.Def).State)
			{
				continue;
			}
			IEnumerable<ExistingResearchRequirement> unlockRequirementsOnThis = noncompleted.GetUnlockRequirements().OfType<ExistingResearchRequirement>().Where((ExistingResearchRequirement p) => ((ExistingResearchRequirementDef)p.RequirementDef).Research == ResearchDef);
			if (unlockRequirementsOnThis.Any())
			{
				if (noncompleted.CheckRequirementsIfCondition(noncompleted._unlockRequirements, unlockRequirementsOnThis))
				{
					nextResearches.Add(noncompleted);
				}
			}
			else if (revealConditionMet && noncompleted.CheckRequirementsIfCondition(noncompleted._unlockRequirements, unlockRequirementsOnThis))
			{
				nextResearches.Add(noncompleted);
			}
		}
		return nextResearches;
	}

	/// <summary>
	/// True only for the Phoenix faction, and only when this research's ID is listed under the
	/// "research" key of its new-entity knowledge.
	/// </summary>
	public bool IsNew()
	{
		GeoPhoenixFaction geoPhoenixFaction = Faction as GeoPhoenixFaction;
		if (geoPhoenixFaction == null || !geoPhoenixFaction.NewEntityKnowledge.ContainsKey("research"))
		{
			return false;
		}
		return geoPhoenixFaction.NewEntityKnowledge["research"].Contains(ResearchID);
	}

	public override string ToString()
	{
		// Shows progress as a percentage. For example, Progress01 of 0.25 prints "25 %".
		return $"{ResearchDef} [{State}] [{Progress01 * 100f} %]";
	}

	public string GetLocalizedName()
	{
		return ResearchDef.ViewElementDef.GetName();
	}

	/// <summary>
	/// Runs before the element is written out. It snapshots every requirement's progress so that
	/// SetupRequirements can restore it on the next Init.
	/// </summary>
	[SerializeCallback(Kind = SerializationCallback.PreWrite)]
	private void OnPreSerialize()
	{
		_serializableRevealRequirementsData = (from s in _revealRequirements.Container.SelectMany((ReseachRequirementOpContainer s) => s.Requirements)
			select s.RecordInstanceData()).ToList();
		_serializableUnlockRequirementsData = (from s in _unlockRequirements.Container.SelectMany((ReseachRequirementOpContainer s) => s.Requirements)
			select s.RecordInstanceData()).ToList();
	}

	public delegate void ResearchEventHandler(ResearchElement research);

	public delegate void ReserachRequirementEventHandler(ResearchElement reserach, ResearchRequirement requirement);

	/// <summary>
	/// One group of requirements combined by a single operation. An empty group always counts as
	/// complete.
	/// </summary>
	internal class ReseachRequirementOpContainer
	{
		public ResearchRequirement[] Requirements;

		public ResearchContainerOperation Operation;

		public bool IsComplete()
		{
			if (Requirements.Length == 0)
			{
				return true;
			}
			// ALL needs every requirement completed, and ANY needs at least one.
			return Operation switch
			{
				ResearchContainerOperation.ALL => Requirements.All((ResearchRequirement r) => r.IsCompleted), 
				ResearchContainerOperation.ANY => Requirements.Any((ResearchRequirement r) => r.IsCompleted), 
				ResearchContainerOperation.NONE => !Requirements.All((ResearchRequirement r) => r.IsCompleted), 
				_ => true, 
			};
		}

		/// <summary>
		/// Same rules as IsComplete, but any requirement in the given set counts as completed even
		/// if it has not finished.
		/// </summary>
		public bool IsCompleteIf(IEnumerable<ResearchRequirement> req)
		{
			if (Requirements.Length == 0)
			{
				return true;
			}
			return Operation switch
			{
				ResearchContainerOperation.ALL => Requirements.All((ResearchRequirement r) => req.Contains(r) || r.IsCompleted), 
				ResearchContainerOperation.ANY => Requirements.Any((ResearchRequirement r) => req.Contains(r) || r.IsCompleted), 
				ResearchContainerOperation.NONE => !Requirements.All((ResearchRequirement r) => req.Contains(r) || r.IsCompleted), 
				_ => true, 
			};
		}
	}

	/// <summary>
	/// Top level of a requirement tree, combining its op containers with its own operation. A null
	/// container array counts as complete.
	/// </summary>
	internal class ReseachRequirementContainer
	{
		public ReseachRequirementOpContainer[] Container;

		public ResearchContainerOperation Operation;

		public bool IsComplete()
		{
			if (Container == null)
			{
				return true;
			}
			// anyMode marks ANY mode. result holds the running result.
			bool anyMode = Operation == ResearchContainerOperation.ANY;
			// ALL starts from true and ANDs in each group, while ANY starts from false and ORs
			// them. For example, ALL over groups [complete, incomplete] returns false at the
			// second group, and ANY over the same groups returns true.
			bool result = !anyMode;
			ReseachRequirementOpContainer[] container = Container;
			foreach (ReseachRequirementOpContainer reseachRequirementOpContainer in container)
			{
				switch (Operation)
				{
				case ResearchContainerOperation.ALL:
					result = result && reseachRequirementOpContainer.IsComplete();
					break;
				case ResearchContainerOperation.ANY:
					result = result || reseachRequirementOpContainer.IsComplete();
					break;
				case ResearchContainerOperation.NONE:
					result = result && !reseachRequirementOpContainer.IsComplete();
					break;
				}
				// Non-ANY modes can never recover from false, so the loop stops at the first
				// failing group.
				if (!anyMode && !result)
				{
					return false;
				}
			}
			return result;
		}

		/// <summary>
		/// Same combination as IsComplete, but it asks each group to treat the given requirements
		/// as completed.
		/// </summary>
		public bool IsCompleteIf(IEnumerable<ResearchRequirement> requirements)
		{
			if (Container == null)
			{
				return true;
			}
			bool anyMode = Operation == ResearchContainerOperation.ANY;
			bool result = !anyMode;
			ReseachRequirementOpContainer[] container = Container;
			foreach (ReseachRequirementOpContainer reseachRequirementOpContainer in container)
			{
				switch (Operation)
				{
				case ResearchContainerOperation.ALL:
					result = result && reseachRequirementOpContainer.IsCompleteIf(requirements);
					break;
				case ResearchContainerOperation.ANY:
					result = result || reseachRequirementOpContainer.IsCompleteIf(requirements);
					break;
				case ResearchContainerOperation.NONE:
					result = result && !reseachRequirementOpContainer.IsCompleteIf(requirements);
					break;
				}
				if (!anyMode && !result)
				{
					return false;
				}
			}
			return result;
		}
	}
}
