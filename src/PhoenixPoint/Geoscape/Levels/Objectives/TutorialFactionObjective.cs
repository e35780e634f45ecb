/*
 * Ties a faction objective to one geoscape tutorial step, which counts as complete once the
 * tutorial reports that step done. While assigned, the objective listens for completed steps and
 * rechecks only when the step type matches. An optional related actor is stored with it and
 * exposed as its only related actor.
 */
using System.Collections.Generic;
using Base.Serialization.General;
using PhoenixPoint.Geoscape.Entities;

namespace PhoenixPoint.Geoscape.Levels.Objectives
{
  [SerializeType]
  public class TutorialFactionObjective : GeoFactionObjective
  {
    [SerializeMember]
    private GeoscapeTutorialStepType _completeStep;
    [SerializeMember]
    private GeoActor _relatedActor;

    public GeoscapeTutorialStepType CompleteStep => this._completeStep;

    public TutorialFactionObjective(
      GeoFaction givenByFaction,
      GeoscapeTutorialStepType completeStep,
      GeoActor relatedActor = null)
      : base(givenByFaction)
    {
      this._completeStep = completeStep;
      this._relatedActor = relatedActor;
    }

    public override IEnumerable<GeoActor> GetRelatedActors()
    {
      // Yields the single stored actor, which is null when none was given.
      yield return this._relatedActor;
    }

    private TutorialFactionObjective()
    {
    }

    public override bool IsCompleted() => this.GeoLevel.Tutorial.IsStepCompleted(this._completeStep);

    public override void OnAssignedToFaction(GeoFaction faction)
    {
      this.GeoLevel.Tutorial.OnTutorialStepCompleted += new GeoscapeTutorial.GeoscapeTutorialStepHandler(this.Tutorial_OnTutorialStepCompleted);
    }

    public override void OnUnassignedFromFaction(GeoFaction faction)
    {
      this.GeoLevel.Tutorial.OnTutorialStepCompleted -= new GeoscapeTutorial.GeoscapeTutorialStepHandler(this.Tutorial_OnTutorialStepCompleted);
    }

    private void Tutorial_OnTutorialStepCompleted(GeoscapeTutorialStep step, int priority)
    {
      // Completions of other steps are ignored.
      if (step.StepType != this._completeStep)
        return;
      this.CheckObjectiveCompletion();
    }
  }
}
