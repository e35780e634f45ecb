/*
 * Tracks one party's diplomacy values toward other parties, with one Relation per key created by
 * StartRelations. Each Relation clamps its value to plus or minus Def.MaxDiplomacy and raises its
 * own change event. PartyDiplomacy subscribes to each of those events and re-raises them as
 * OnDiplomacyChanged with its own Party key; it also raises that event once when a relation is
 * started. The event subscriptions carry no serialization mark, so the PostRead callback
 * subscribes again to each loaded relation. Numeric values map to states through the ordered
 * ranges in Def.DiplomacyStates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Serialization.General;
using Base.UI;

namespace PhoenixPoint.Common.Core
{
  [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeMarked)]
  public class PartyDiplomacy
  {
    [SerializeMember]
    public readonly PartyDiplomacySettingsDef Def;
    [SerializeMember]
    public readonly IDiplomaticPartyKey Party;
    [SerializeMember]
    private readonly Dictionary<IDiplomaticPartyKey, PartyDiplomacy.Relation> _relations = new Dictionary<IDiplomaticPartyKey, PartyDiplomacy.Relation>();

    public int MaxDiplomacy => this.Def.MaxDiplomacy;

    public IEnumerable<IDiplomaticPartyKey> RelatedParties => this._relations.Select(p => p.Key);

    public IEnumerable<PartyDiplomacy.Relation> Relations => (IEnumerable<PartyDiplomacy.Relation>) this._relations.Values;

    public event PartyDiplomacy.PartyDiplomacyChangedHandler OnDiplomacyChanged;

    /// <summary>
    /// Leaves Def and Party null; only the relation table starts filled (empty).
    /// </summary>
    public PartyDiplomacy()
    {
    }

    public PartyDiplomacy(IDiplomaticParty party, PartyDiplomacySettingsDef def)
    {
      this.Party = party.Key;
      this.Def = def;
    }

    /// <summary>
    /// Returns null when no relation was started with that party's key.
    /// </summary>
    public PartyDiplomacy.Relation GetRelation(IDiplomaticParty withParty)
    {
      PartyDiplomacy.Relation relation = (PartyDiplomacy.Relation) null;
      this._relations.TryGetValue(withParty.Key, out relation);
      return relation;
    }

    /// <summary>
    /// A missing relation reads as 0, the same as a relation started with the default value.
    /// </summary>
    public int GetDiplomacy(IDiplomaticParty withParty) => this.GetRelation(withParty)?.Diplomacy ?? 0;

    /// <summary>
    /// Throws if StartRelations was not called for this party. The sum is clamped by Relation: with
    /// Max 100, a value of 90 and a change of +25 stores 100 and reports old 90, new 100.
    /// </summary>
    public void ModifyDiplomacy(IDiplomaticParty withParty, int diplomacyChange)
    {
      PartyDiplomacy.Relation relation = this.GetRelation(withParty);
      if (relation == null)
        throw new Exception(string.Format("{0} does not have diplomatic relations with {1}", (object) this.Party, (object) withParty));
      relation.Diplomacy += diplomacyChange;
    }

    /// <summary>
    /// Has the same precondition as ModifyDiplomacy. A value outside the bounds is clamped, so -130
    /// with Max 100 becomes -100.
    /// </summary>
    public void SetDiplomacy(IDiplomaticParty withParty, int diplomacy)
    {
      PartyDiplomacy.Relation relation = this.GetRelation(withParty);
      if (relation == null)
        throw new Exception(string.Format("{0} does not have diplomatic relations with {1}", (object) this.Party, (object) withParty));
      relation.Diplomacy = diplomacy;
    }

    public PartyDiplomacy.Relation StartRelations(IDiplomaticParty withParty, int diplomacy = 0) => this.StartRelations(withParty.Key, diplomacy);

    /// <summary>
    /// Dictionary.Add throws on a second start with the same key, so each party can be started only
    /// once. The relation is stored before the event fires, so handlers can already find it through
    /// GetRelation.
    /// </summary>
    protected virtual PartyDiplomacy.Relation StartRelations(
      IDiplomaticPartyKey withParty,
      int diplomacy = 0)
    {
      // The initializer sets the bounds before Diplomacy, so the starting value is clamped by the
      // real bounds. The relation's own event has no subscriber yet, so this assignment raises
      // nothing.
      PartyDiplomacy.Relation relation = new PartyDiplomacy.Relation(withParty)
      {
        MaxValue = this.MaxDiplomacy,
        MinValue = -this.MaxDiplomacy,
        Diplomacy = diplomacy
      };
      relation.OnDiplomacyChanged += (PartyDiplomacy.Relation.DiplomacyChangedHandler) ((r, o, n) =>
      {
        PartyDiplomacy.PartyDiplomacyChangedHandler diplomacyChanged = this.OnDiplomacyChanged;
        if (diplomacyChanged == null)
          return;
        diplomacyChanged(this.Party, r);
      });
      this._relations.Add(withParty, relation);
      PartyDiplomacy.PartyDiplomacyChangedHandler diplomacyChanged1 = this.OnDiplomacyChanged;
      if (diplomacyChanged1 != null)
        diplomacyChanged1(this.Party, relation);
      return relation;
    }

    /// <summary>
    /// Returns the first entry in list order whose range holds the value, so where ranges overlap
    /// the earlier entry wins. Throws when no range covers the value.
    /// </summary>
    public PartyDiplomacyStateEntry GetDiplomationStateEntry(int diplomacy)
    {
      foreach (PartyDiplomacyStateEntry diplomacyState in (IEnumerable<PartyDiplomacyStateEntry>) this.Def.DiplomacyStates)
      {
        if (diplomacyState.Range.IsInRange(diplomacy))
          return diplomacyState;
      }
      throw new Exception(string.Format("No diplomay state found for value {0} in def {1}!", (object) diplomacy, (object) this.Def.name));
    }

    public PartyDiplomacyStateEntry GetDiplomationStateEntry(PartyDiplomacy.Relation relation) => this.GetDiplomationStateEntry(relation.Diplomacy);

    public PartyDiplomacyStateEntry GetDiplomacyStateEntry(IDiplomaticParty party)
    {
      return this.GetDiplomationStateEntry(this.GetRelation(party));
    }

    public PartyDiplomacyState GetDiplomacyState(int diplomacy) => this.GetDiplomationStateEntry(diplomacy).State;

    public PartyDiplomacyState GetDiplomacyState(PartyDiplomacy.Relation relation) => this.GetDiplomationStateEntry(relation).State;

    /// <summary>
    /// A party with no relation gives PartyDiplomacyState.None without consulting the ranges.
    /// </summary>
    public PartyDiplomacyState GetDiplomacyState(IDiplomaticParty party)
    {
      PartyDiplomacy.Relation relation = this.GetRelation(party);
      return relation == null ? PartyDiplomacyState.None : this.GetDiplomationStateEntry(relation)?.State ?? PartyDiplomacyState.None;
    }

    /// <summary>
    /// Adds one forwarding handler per relation. Calling this twice would forward each change
    /// twice.
    /// </summary>
    protected void RegisterRelationCallbacks()
    {
      foreach (PartyDiplomacy.Relation relation in this.Relations)
        relation.OnDiplomacyChanged += (PartyDiplomacy.Relation.DiplomacyChangedHandler) ((r, o, n) =>
        {
          PartyDiplomacy.PartyDiplomacyChangedHandler diplomacyChanged = this.OnDiplomacyChanged;
          if (diplomacyChanged == null)
            return;
          diplomacyChanged(this.Party, r);
        });
    }

    [SerializeCallback(Kind = SerializationCallback.PostRead)]
    private void AfterDeserialization(SerializedObjectData serObj) => this.RegisterRelationCallbacks();

    public delegate void PartyDiplomacyChangedHandler(
      IDiplomaticPartyKey party,
      PartyDiplomacy.Relation relation);

    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeMarked)]
    public class Relation
    {
      [SerializeMember]
      private IDiplomaticPartyKey _withParty;
      /// <summary>
      /// Bounds of plus or minus int.MaxValue mean no real clamping until StartRelations sets the
      /// def's bounds.
      /// </summary>
      [SerializeMember]
      internal int MaxValue = int.MaxValue;
      [SerializeMember]
      internal int MinValue = -int.MaxValue;
      [SerializeMember]
      private int _diplomacy;

      public IDiplomaticPartyKey WithParty => this._withParty;

      public int Diplomacy
      {
        get => this._diplomacy;
        // The setter is internal, so code outside the assembly changes values only through
        // PartyDiplomacy. It clamps first, then raises the event even when the stored value did
        // not change, such as setting 100 again at the upper bound.
        internal set
        {
          value = Math.Max(Math.Min(value, this.MaxValue), this.MinValue);
          int diplomacy = this._diplomacy;
          this._diplomacy = value;
          PartyDiplomacy.Relation.DiplomacyChangedHandler diplomacyChanged = this.OnDiplomacyChanged;
          if (diplomacyChanged == null)
            return;
          diplomacyChanged(this, diplomacy, this._diplomacy);
        }
      }

      public event PartyDiplomacy.Relation.DiplomacyChangedHandler OnDiplomacyChanged;

      internal Relation(IDiplomaticPartyKey withParty) => this._withParty = withParty;

      /// <summary>
      /// Lets the serializer create the instance with its WithParty key through the internal
      /// constructor.
      /// </summary>
      [SerializeCustomCreate]
      private static PartyDiplomacy.Relation CreateCustomRelation(
        SerializedObjectData serObj,
        IDiplomaticPartyKey WithParty)
      {
        return new PartyDiplomacy.Relation(WithParty);
      }

      public delegate void DiplomacyChangedHandler(
        PartyDiplomacy.Relation relation,
        int oldValue,
        int newValue);
    }
  }
}
