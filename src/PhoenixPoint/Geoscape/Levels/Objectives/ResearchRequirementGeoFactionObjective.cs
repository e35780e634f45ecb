/*
 * Tracks a faction objective that is complete once a research element reaches the Unlocked state.
 * While the objective is assigned, it listens to the element's events. Becoming available for
 * research triggers a completion check, and requirement progress refreshes the objective. When
 * there is a counter requirement, the title shows the progress of the first one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Serialization.General;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Entities.Research.Requirement;

namespace PhoenixPoint.Geoscape.Levels.Objectives
{
  [SerializeType]
  public class ResearchRequirementGeoFactionObjective : GeoFactionObjective
  {
    [SerializeMember]
    public readonly ResearchElement Research;
    /// <summary>
    /// Not serialized. It is filled on the first read of Requirements from the research's unlock
    /// requirements and reused after that.
    /// </summary>
    private List<ResearchRequirement> _requirements;

    public IEnumerable<ResearchRequirement> Requirements => (IEnumerable<ResearchRequirement>) (this._requirements ?? (this._requirements = this.Research.GetUnlockRequirements().ToList<ResearchRequirement>()));

    public ResearchRequirement TrackingRequirement => this.Requirements.FirstOrDefault<ResearchRequirement>((Func<ResearchRequirement, bool>) (r => r.IsCounterRequirement));

    public ResearchRequirementGeoFactionObjective(
      GeoFaction givenByFaction,
      ResearchElement research)
      : base(givenByFaction)
    {
      this.Research = research;
    }

    private ResearchRequirementGeoFactionObjective()
    {
    }

    public override string GetTitle()
    {
      ResearchRequirement trackingRequirement = this.TrackingRequirement;
      // The localized requirement text serves as a format string, with {0} as Progress and {1} as
      // Total. A missing text gives an empty title.
      return trackingRequirement == null ? base.GetTitle() : string.Format(trackingRequirement.RequirementDef.RequirementText?.Localize() ?? string.Empty, (object) trackingRequirement.Progress, (object) trackingRequirement.Total);
    }

    public override bool IsCompleted() => this.Research.State == ResearchState.Unlocked;

    public override void OnAssignedToFaction(GeoFaction faction)
    {
      this.Research.OnAvailableForResearch += new ResearchElement.ResearchEventHandler(this.Research_OnUnlocked);
      this.Research.OnRequirementProgress += new ResearchElement.ReserachRequirementEventHandler(this.Research_OnRequirementProgress);
    }

    public override void OnUnassignedFromFaction(GeoFaction faction)
    {
      // Removing a newly created delegate works because delegates compare equal by target and
      // method.
      this.Research.OnAvailableForResearch -= new ResearchElement.ResearchEventHandler(this.Research_OnUnlocked);
      this.Research.OnRequirementProgress -= new ResearchElement.ReserachRequirementEventHandler(this.Research_OnRequirementProgress);
    }

    private void Research_OnUnlocked(ResearchElement research) => this.CheckObjectiveCompletion();

    private void Research_OnRequirementProgress(
      ResearchElement reserach,
      ResearchRequirement requirement)
    {
      this.UpdateObjective();
    }
  }
}
