/*
 * Extends a party's diplomacy with faction-specific data. Beside each relation with another
 * faction definition it keeps a serialized FactionDiplomacyState, which holds either a diplomatic
 * objective at a map site or an aggression request asking that faction to sabotage a zone type of
 * a third faction. SetMaxDiplomacyState sets the bounds of a relation, and a diplomacy change
 * toward one faction can be spread to the other factions as proportional secondary shifts. Several
 * methods look up the current GeoLevelController on each call, so a geoscape level must be loaded.
 * The events announce each change and carry the faction, the affected state and the old value or
 * the request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Serialization.General;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Sites;

namespace PhoenixPoint.Geoscape.Levels.Factions
{
  [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeMarked)]
  public class FactionDiplomacy : PartyDiplomacy
  {
    /// <summary>
    /// Holds one entry per relation whose party is a PPFactionDef; StartRelations appends them. The
    /// GetFactionDiplomacyState overloads return the first entry matching the faction definition,
    /// or null when there is none.
    /// </summary>
    [SerializeMember]
    private readonly List<FactionDiplomacyState> _factionsDiplomacyState = new List<FactionDiplomacyState>();

    public PPFactionDef FactionDef => (PPFactionDef) this.Party;

    /// <summary>
    /// Resolved through the current level on every read, so it is not cached and needs a loaded
    /// level.
    /// </summary>
    public GeoFaction Faction => GameUtl.CurrentLevel().GetComponent<GeoLevelController>().GetFaction(this.FactionDef);

    public event FactionDiplomacy.FactionDiplomaticObjectiveChangedHandler OnFactionDiplomaticObjectiveChanged;

    public event FactionDiplomacy.FactionDiplomacyStateChangedHandler OnFactionDiplomacyStateChanged;

    public event FactionDiplomacy.FactionAggressionRequestHandler OnNewAggressionRequest;

    public event FactionDiplomacy.FactionAggressionRequestHandler OnAggressionRequestRemoved;

    public event FactionDiplomacy.FactionAggressionRequestHandler OnAggressionRequestAccepted;

    public FactionDiplomacy()
    {
    }

    public FactionDiplomacy(GeoFaction faction, PartyDiplomacySettingsDef def)
      : base((IDiplomaticParty) faction, def)
    {
    }

    /// <summary>
    /// With limitMax true the state becomes a ceiling. The maximum is set to the top of that
    /// state's range, the minimum is reset to -MaxDiplomacy, and a higher current value is lowered
    /// to the new maximum. With limitMax false it becomes a floor. The maximum is reset to
    /// MaxDiplomacy, the minimum is raised to the bottom of the range, and a lower current value is
    /// lifted to it.
    /// </summary>
    public void SetMaxDiplomacyState(
      GeoFaction otherFaction,
      PartyDiplomacyState state,
      bool limitMax = true)
    {
      PartyDiplomacy.Relation relation = this.GetRelation((IDiplomaticParty) otherFaction);
      PartyDiplomacyStateEntry stateEntry = this.Def.GetStateEntry(state);
      // The previous state comes from the old maximum, read before either bound changes. It is
      // passed to the event even when limitMax is false.
      PartyDiplomacyState prevMaxState = this.GetDiplomationStateEntry(relation.MaxValue).State;
      if (limitMax)
      {
        relation.MaxValue = stateEntry.Range.Max;
        if (relation.Diplomacy > relation.MaxValue)
          relation.Diplomacy = relation.MaxValue;
      }
      else
        relation.MaxValue = this.MaxDiplomacy;
      if (!limitMax)
      {
        relation.MinValue = stateEntry.Range.Min;
        if (relation.Diplomacy < relation.MinValue)
          relation.Diplomacy = relation.MinValue;
      }
      else
        relation.MinValue = -this.MaxDiplomacy;
      this.OnFactionDiplomacyStateChanged?.Invoke(this.Faction, otherFaction, state, prevMaxState);
    }

    /// <summary>
    /// Checks each related faction whose definition updates diplomacy with factions, comparing this
    /// faction's attitude toward it with its attitude back. When this side is warmer, there is a
    /// chance of a one-point decline, in proportion to the gap. Example: this side is 40, the other
    /// side is 10 and the other MaxDiplomacy is 100. The gap is 30, and Random.Range(0, 200) yields
    /// 0 to 199, so 30 of 200 values (15%) lower this side to 39.
    /// </summary>
    public void ShiftToHostileDiplomacy()
    {
      GeoLevelController levelController = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
      GeoFaction factionForObjectives = GameUtl.CurrentLevel().GetComponent<GeoLevelController>().GetFaction((PPFactionDef) this.Party);
      foreach (IDiplomaticPartyKey relatedParty in this.RelatedParties)
      {
        PPFactionDef ppFactionDef = relatedParty as PPFactionDef;
        // Related parties that are not faction definitions are skipped.
        if (!((UnityEngine.Object) ppFactionDef == (UnityEngine.Object) null))
        {
          GeoFaction faction = levelController.GetFaction(ppFactionDef);
          if (faction.Def.UpdateDiplomacyWithFactions)
          {
            int diplomacyGap = this.GetDiplomacy((IDiplomaticParty) faction) - faction.Diplomacy.GetDiplomacy((IDiplomaticParty) factionForObjectives);
            // A gap of zero or less changes nothing, so the sign step below always subtracts
            // exactly one.
            if (diplomacyGap > 0)
            {
              int absoluteValue = Math.Abs(diplomacyGap);
              if (UnityEngine.Random.Range(0, 2 * faction.Diplomacy.MaxDiplomacy) < absoluteValue)
                this.ModifyDiplomacy((IDiplomaticParty) faction, Math.Sign(-diplomacyGap));
            }
          }
        }
      }
    }

    protected override PartyDiplomacy.Relation StartRelations(
      IDiplomaticPartyKey withParty,
      int diplomacy = 0)
    {
      // Only relations with faction definitions get a FactionDiplomacyState, so other kinds of
      // party have no objective or request slot.
      PartyDiplomacy.Relation relation = base.StartRelations(withParty, diplomacy);
      if (withParty is PPFactionDef)
        this._factionsDiplomacyState.Add(new FactionDiplomacyState(relation));
      return relation;
    }

    public FactionDiplomacyState GetFactionDiplomacyState(GeoFaction faction) => this._factionsDiplomacyState.FirstOrDefault<FactionDiplomacyState>((Func<FactionDiplomacyState, bool>) (state => (UnityEngine.Object) state.FactionDef == (UnityEngine.Object) faction.Def.PPFactionDef));

    public FactionDiplomacyState GetFactionDiplomacyState(GeoFactionDef faction) => this._factionsDiplomacyState.FirstOrDefault<FactionDiplomacyState>((Func<FactionDiplomacyState, bool>) (state => (UnityEngine.Object) state.FactionDef == (UnityEngine.Object) faction.PPFactionDef));

    public FactionDiplomacyState GetFactionDiplomacyState(PPFactionDef faction) => this._factionsDiplomacyState.FirstOrDefault<FactionDiplomacyState>((Func<FactionDiplomacyState, bool>) (state => (UnityEngine.Object) state.FactionDef == (UnityEngine.Object) faction));

    /// <summary>
    /// Each other faction in the state list except towardsFaction adjusts its own diplomacy toward
    /// towardsFaction by the amount computed in GenerateSecondaryFactionAttitudeChange.
    /// </summary>
    public void ApplySecondaryFactionAttitudeChange(
      GeoFaction towardsFaction,
      int diplomacyChanged)
    {
      if (diplomacyChanged == 0)
        return;
      foreach (KeyValuePair<GeoFaction, int> factionAttitudeChange in this.GenerateSecondaryFactionAttitudeChange(towardsFaction, diplomacyChanged))
      {
        GeoFaction key = factionAttitudeChange.Key;
        int change = factionAttitudeChange.Value;
        key.Diplomacy.ModifyDiplomacy((IDiplomaticParty) towardsFaction, change);
      }
    }

    /// <summary>
    /// True only when a state exists, it has no point-of-interest objective, and it has either no
    /// aggression request or one not yet accepted.
    /// </summary>
    public bool CanGenerateRequestsForFaction(GeoFaction faction)
    {
      FactionDiplomacyState state = this.GetFactionDiplomacyState(faction);
      return state != null && !((UnityEngine.Object) state.PointOfInterest != (UnityEngine.Object) null) && (state.AggresionMission == null || !state.AggresionMission.Accepted);
    }

    /// <summary>
    /// Moves the objective marker: the old site loses its DiplomaticObjectiveFaction and the new
    /// site, if any, gets this faction. A null poi clears the objective but still stores the new
    /// title and description. Setting a site also drops any pending aggression request, so after
    /// this call the state holds a site objective or a request, not both. Listeners receive the
    /// state and the old site. Does nothing when no state exists for withFaction.
    /// </summary>
    public void SetDiplomacyObjective(
      GeoFaction withFaction,
      LocalizedTextBind title,
      LocalizedTextBind description,
      GeoSite poi)
    {
      FactionDiplomacyState factionDiplomacyState = this.GetFactionDiplomacyState(withFaction);
      if (factionDiplomacyState == null)
        return;
      GeoSite pointOfInterest = factionDiplomacyState.PointOfInterest;
      if ((UnityEngine.Object) pointOfInterest != (UnityEngine.Object) null)
        pointOfInterest.DiplomaticObjectiveFaction = (GeoFaction) null;
      if ((UnityEngine.Object) poi != (UnityEngine.Object) null)
      {
        GeoFaction faction = GameUtl.CurrentLevel().GetComponent<GeoLevelController>().GetFaction((PPFactionDef) this.Party);
        poi.DiplomaticObjectiveFaction = faction;
      }
      factionDiplomacyState.PointOfInterest = poi;
      factionDiplomacyState.Description = description;
      factionDiplomacyState.Title = title;
      if ((UnityEngine.Object) factionDiplomacyState.PointOfInterest != (UnityEngine.Object) null)
        this.RemoveAggressionRequest(factionDiplomacyState);
      this.OnFactionDiplomaticObjectiveChanged?.Invoke(factionDiplomacyState, pointOfInterest);
    }

    /// <summary>
    /// Expects a state to exist for offerForFaction; clearing its request raises
    /// OnAggressionRequestRemoved.
    /// </summary>
    public void CompleteAggressionRequest(GeoFaction offerForFaction)
    {
      FactionDiplomacyState factionDiplomacyState = this.GetFactionDiplomacyState(offerForFaction);
      this.RemoveAggressionRequest(factionDiplomacyState);
    }

    /// <summary>
    /// Does nothing when there is no request. Otherwise it clears the request first, then raises
    /// the event with the request that was removed.
    /// </summary>
    private void RemoveAggressionRequest(FactionDiplomacyState diplomacyState)
    {
      FactionAggressionRequest aggresionMission = diplomacyState.AggresionMission;
      if (aggresionMission == null)
        return;
      diplomacyState.AggresionMission = (FactionAggressionRequest) null;
      this.OnAggressionRequestRemoved?.Invoke(this.Faction, diplomacyState, aggresionMission);
    }

    public void GenerateNewAggressionRequest(GeoFaction offerForFaction)
    {
      FactionDiplomacyState factionDiplomacyState = this.GetFactionDiplomacyState(offerForFaction);
      this.GenerateNewAggressionRequest(factionDiplomacyState);
    }

    /// <summary>
    /// Any existing request is removed first, so if no zone type qualifies below, the state ends up
    /// with no request at all.
    /// </summary>
    private void GenerateNewAggressionRequest(FactionDiplomacyState diplomacyState)
    {
      this.RemoveAggressionRequest(diplomacyState);
      GeoLevelController levelController = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
      // Targets exclude both the faction the request is offered to and this faction itself.
      List<GeoFaction> candidateTargets = levelController.FactionsWithDiplomacy.Where<GeoFaction>((Func<GeoFaction, bool>) (f => (UnityEngine.Object) f.Def.PPFactionDef != (UnityEngine.Object) diplomacyState.FactionDef && f.Def.PPFactionDef != (UnityEngine.Object) this.FactionDef)).ToList<GeoFaction>();
      GeoFaction currentFaction = levelController.GetFaction(this.FactionDef);
      // The weight is the negation of the candidate's diplomacy toward this faction, so candidates
      // that regard this faction worse weigh more.
      GeoFaction targetFaction = candidateTargets.WeightedRandomElement<GeoFaction>((Func<GeoFaction, float>) (s => -s.Diplomacy.GetDiplomacy((IDiplomaticParty) currentFaction)));
      // Counts zones by definition across all of the target's havens. For example, three havens
      // each holding one zone of a definition give that definition a count of 3, which becomes its
      // weight when picking below.
      Dictionary<GeoHavenZoneDef, int> zoneCounts = new Dictionary<GeoHavenZoneDef, int>();
      foreach (GeoHaven haven in targetFaction.Havens)
      {
        foreach (GeoHavenZone zone in haven.Zones)
        {
          if (!zoneCounts.ContainsKey(zone.Def))
            zoneCounts.Add(zone.Def, 0);
          ++zoneCounts[zone.Def];
        }
      }
      // Keeps only zone types that offer a sabotage mission.
      zoneCounts.RemoveWhere<GeoHavenZoneDef, int>((Func<KeyValuePair<GeoHavenZoneDef, int>, bool>) (data => !data.Key.AvailableMissions.OfType<SabotageZoneMissionTypeDef>().Any<SabotageZoneMissionTypeDef>()));
      // Drops zone types that other factions' requests toward the same requesting faction already
      // target at this same target faction. A new request therefore does not repeat such a zone
      // type.
      foreach (FactionDiplomacyState factionDiplomacyState in this._factionsDiplomacyState)
      {
        if (!((UnityEngine.Object) factionDiplomacyState.FactionDef == (UnityEngine.Object) diplomacyState.FactionDef))
        {
          FactionDiplomacyState otherFactionState = levelController.GetFaction(factionDiplomacyState.FactionDef).Diplomacy.GetFactionDiplomacyState(diplomacyState.FactionDef);
          if (otherFactionState != null && otherFactionState.AggresionMission != null && !((UnityEngine.Object) otherFactionState.AggresionMission.AgainstFaction != (UnityEngine.Object) targetFaction.Def))
            zoneCounts.Remove(otherFactionState.AggresionMission.AgainstZoneType);
        }
      }
      if (zoneCounts.Count == 0)
        return;
      // Zone types are picked with their counts as weights, so a type found in more havens is more
      // likely to be chosen.
      GeoHavenZoneDef zoneType = zoneCounts.WeightedRandomElement<KeyValuePair<GeoHavenZoneDef, int>>((Func<KeyValuePair<GeoHavenZoneDef, int>, float>) (z => (float) z.Value)).Key;
      // Description and Summary both take the target's zone request text, and the rewards come
      // from this faction's win reward.
      FactionAggressionRequest requestState = new FactionAggressionRequest()
      {
        AgainstFaction = targetFaction.Def,
        FromFaction = currentFaction.Def,
        AgainstZoneType = zoneType,
        Description = targetFaction.Def.AttackFactionRequestZoneDescription,
        Summary = targetFaction.Def.AttackFactionRequestZoneDescription,
        ResourcesReward = currentFaction.Def.DiplomaticRequestWinReward.Resources,
        FactionDiplomacyReward = currentFaction.Def.DiplomaticRequestWinReward.FactionDiplomacyValue
      };
      diplomacyState.AggresionMission = requestState;
      this.OnNewAggressionRequest?.Invoke(currentFaction, diplomacyState, requestState);
    }

    /// <summary>
    /// Expects a state with a pending request for forFaction. Once the request is accepted,
    /// CanGenerateRequestsForFaction returns false until the request is removed.
    /// </summary>
    public void AcceptAggressionRequest(GeoFaction forFaction)
    {
      FactionDiplomacyState factionDiplomacyState = this.GetFactionDiplomacyState(forFaction);
      factionDiplomacyState.AggresionMission.Accepted = true;
      this.OnAggressionRequestAccepted?.Invoke(this.Faction, factionDiplomacyState, factionDiplomacyState.AggresionMission);
    }

    /// <summary>
    /// For each other faction in the state list, the shift is its diplomacy toward this faction
    /// times diplomacyChanged, divided by 100 with integer truncation toward zero; zero shifts are
    /// dropped. Examples: 50 with a change of +10 gives 500/100 = 5, and -30 gives -3. A value of 5
    /// with a change of 3 gives 15/100 = 0 and is left out. A diplomacyChanged of 0 returns an
    /// empty list.
    /// </summary>
    public IEnumerable<KeyValuePair<GeoFaction, int>> GenerateSecondaryFactionAttitudeChange(
      GeoFaction towardsFaction,
      int diplomacyChanged)
    {
      List<KeyValuePair<GeoFaction, int>> factionAttitudeChanges = new List<KeyValuePair<GeoFaction, int>>();
      if (diplomacyChanged != 0)
      {
        GeoLevelController levelController = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
        GeoFaction currentFaction = levelController.GetFaction((PPFactionDef) this.Party);
        foreach (FactionDiplomacyState factionDiplomacyState in this._factionsDiplomacyState)
        {
          if (!((UnityEngine.Object) factionDiplomacyState.FactionDef == (UnityEngine.Object) towardsFaction.Def.PPFactionDef))
          {
            GeoFaction faction = levelController.GetFaction(factionDiplomacyState.FactionDef);
            int attitudeChange = faction.Diplomacy.GetDiplomacy((IDiplomaticParty) currentFaction) * diplomacyChanged / 100;
            if (attitudeChange != 0)
              factionAttitudeChanges.Add(new KeyValuePair<GeoFaction, int>(faction, attitudeChange));
          }
        }
      }
      return (IEnumerable<KeyValuePair<GeoFaction, int>>) factionAttitudeChanges;
    }

    /// <summary>
    /// Runs as the post-read serialization callback, so relation callbacks are registered again on
    /// each loaded instance.
    /// </summary>
    [SerializeCallback(Kind = SerializationCallback.PostRead)]
    private void AfterDeserialization(SerializedObjectData serObj) => this.RegisterRelationCallbacks();

    /// <summary>
    /// oldPoi is the site that held the objective before the change and may be null.
    /// </summary>
    public delegate void FactionDiplomaticObjectiveChangedHandler(
      FactionDiplomacyState state,
      GeoSite oldPoi);

    /// <summary>
    /// previousState is derived from the maximum bound as it was before the change.
    /// </summary>
    public delegate void FactionDiplomacyStateChangedHandler(
      GeoFaction faction,
      GeoFaction towards,
      PartyDiplomacyState state,
      PartyDiplomacyState previousState);

    public delegate void FactionAggressionRequestHandler(
      GeoFaction faction,
      FactionDiplomacyState state,
      FactionAggressionRequest request);
  }
}
