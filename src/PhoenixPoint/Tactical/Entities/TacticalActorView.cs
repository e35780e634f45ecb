/*
 * Actor view that finds an above-unit rig transform when the actor enters play and keeps status
 * particles and overwatch cones in step with reveal state and UI selection. A change of shown mode
 * sets particle visibility for each TacStatus and shows the short overwatch cone only when
 * revealed; selecting the actor shows the full cone and hides the short one, and deselecting does
 * the reverse.
 */
using System.Linq;
using Base.Defs;
using Base.Entities;
using Base.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities
{
  public class TacticalActorView : TacticalActorViewBase
  {
    public TacticalActorViewDef TacticalActorViewDef => this.Def<TacticalActorViewDef>();

    public Transform AboveUnitTransform { get; private set; }

    public override void OnActorEnteredPlay(ActorComponent actor)
    {
      base.OnActorEnteredPlay(actor);
      // Without an addons manager AboveUnitTransform stays null, so code reading it has to allow
      // for that.
      if (ActorBase.AddonsManager != null)
        AboveUnitTransform = ActorBase.AddonsManager.RigHotTransforms.GetHotTransform(TacticalActorViewDef.AboveUnitHotTransformName);
    }

    protected override void SetShownModeInternal(KnownState state)
    {
      // This is compared before the base call because the base call updates ShownMode; when the
      // mode is unchanged, statuses and cones are left alone.
      bool modeChanged = ShownMode != state;
      base.SetShownModeInternal(state);
      if (!modeChanged)
        return;
      bool isRevealed = ShownMode == KnownState.Revealed;
      if (ActorBase.Status != null)
      {
        foreach (TacStatus tacStatus in ActorBase.Status.Statuses.OfType<TacStatus>())
          tacStatus.SetParticleSystemsVisibleState(isRevealed);
      }
      SetOverwatchVisuals(false, isRevealed);
    }

    public override void OnSelectedInUI(bool selected)
    {
      base.OnSelectedInUI(selected);
      SetOverwatchVisuals(selected, !selected);
    }

    public void SetOverwatchVisuals(bool fullConeEnabled, bool shortConeEnabled)
    {
      if (ActorBase.Status == null)
      {
        return;
      }

      OverwatchStatus overwatchStatus = ActorBase.Status.GetStatus<OverwatchStatus>();
      // Actors without an overwatch status are left unchanged.
      overwatchStatus?.SetConeVisualsMode(fullConeEnabled, shortConeEnabled);
    }
  }
}
