/*
 * Owns a Timing clock. The root instance creates the scheduler and drives it from two Unity
 * coroutines, one per frame and one per fixed step; any other instance hangs its Timing under the
 * game's root clock as a child.
 */
using System.Collections;
using System.Collections.Generic;
using Base.Core;
using UnityEngine;

namespace Base.Core
{
  [DefaultExecutionOrder(-155)]
  public class TimeComponent : MonoBehaviour, TimeSource
  {
    public Timing Timing { get; } = new Timing();

    public bool RootTime = true;

    void Awake()
    {
      if (RootTime)
      {
        Timing.Scheduler = new TimingScheduler(Timing);
        // Exceptions from scheduled updateables are logged together with the updateable so a
        // broken call chain can be traced.
        Timing.Scheduler.OnUpdateableException += (upd, ex) =>
        {
          Debug.LogException(ex);
          Debug.LogError($"CHECK/REPORT PREVIOUS ERROR!!! Broken coroutine call chain:\n{upd}");
        };


        StartCoroutine(UpdateScheduler(TimingScheduler.UpdatePhase.Regular));
        StartCoroutine(UpdateScheduler(TimingScheduler.UpdatePhase.Fixed));
      }
      else
      {
        var standardTime = GameUtl.Game().GetComponent<TimeSource>().Timing;
        Timing.ParentTime = standardTime;
      }
    }
    
    private IEnumerator UpdateScheduler(TimingScheduler.UpdatePhase phase)
    {
      for(;;)
      {
        Timing.Scheduler.Update(phase);
        
        // The regular loop resumes once per frame and the fixed loop after each fixed update, so
        // each phase updates once per its Unity cycle.
        switch(phase)
        {
          case TimingScheduler.UpdatePhase.Regular:
            yield return null;
            break;
          case TimingScheduler.UpdatePhase.Fixed:
            yield return new WaitForFixedUpdate();
            break;
          default:
            throw new System.ArgumentOutOfRangeException(nameof(phase), $"Invalid update phase: {phase}");
        }
      }
    }
  }
}
