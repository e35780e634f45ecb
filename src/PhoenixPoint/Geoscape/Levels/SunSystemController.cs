/*
 * Turns the sun rig to match the level's in-game clock. When the level enters Playing, it finds
 * the SeasonRotation and DayNightRotation transforms under the level's SunSystem and keeps the
 * level's Timing. Each Update sets the day-night yaw from the time of day and the seasonal tilt
 * from the position in the year. When the level unloads, it drops Timing so that Update does
 * nothing. Because DayNightRotation is a child of SeasonRotation, the daily spin happens inside
 * the tilted frame.
 */
using System;
using Base.Core;
using Base.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Levels
{
  public class SunSystemController : MonoBehaviour, ILevelStateListener
  {
    private const double SecondsPerDay = 86400;
    public float EarthAxisTilt = 23.5f;
    private Transform _seasonRotation;
    private Transform _dayNightRotation;
    private Timing _levelTiming;

    private void Update()
    {
      // Timing is null before the level reaches Playing and after it unloads.
      if (this._levelTiming == null)
        return;
      DateTime dateTime = this._levelTiming.Now.DateTime;
      double totalSeconds = (dateTime - dateTime.Date).TotalSeconds;
      // Maps the day onto 0 to 360 degrees, so 06:00, which is 21600 seconds, gives 90.
      double dayAngle = totalSeconds / 86400.0 * 360.0;
      this._dayNightRotation.localEulerAngles = new Vector3(0.0f, (float) dayAngle, 0.0f);
      DateTime yearStart = new DateTime(dateTime.Year, 1, 1);
      double secondsIntoYear = (dateTime - yearStart).TotalSeconds;
      DateTime nextYearStart = new DateTime(dateTime.Year + 1, 1, 1);
      double yearSeconds = (nextYearStart - yearStart).TotalSeconds;
      DateTime solstice = new DateTime(dateTime.Year, 6, 21);
      double secondsToSolstice = (solstice - new DateTime(dateTime.Year, 1, 1)).TotalSeconds;
      // The seasonal sine is shifted so that its zero falls halfway to June 21. In a non-leap year
      // that is 85.5 days in, and its peak comes 91.25 days later.
      double seasonPhase = secondsIntoYear - secondsToSolstice / 2.0;
      // Wraps early-year dates to the end of the cycle. For example, on 1 January the phase is
      // -85.5 days, which becomes 279.5 days.
      if (seasonPhase < 0.0)
        seasonPhase = yearSeconds + seasonPhase;
      // For 1 January, 279.5/365 of a turn is about 275.7 degrees. Its sine is about -0.998, which
      // gives a tilt of about -23.45.
      double tiltAngle =
        Math.Sin(seasonPhase / yearSeconds * 2.0 * Mathf.PI) * (double) this.EarthAxisTilt;
      this._seasonRotation.localEulerAngles = new Vector3((float) tiltAngle, 0.0f, 0.0f);
    }

    public int LevelListenerPriority => 0;

    /// <summary>
    /// Only the Playing and Unloading states are handled; other state changes are ignored.
    /// </summary>
    public void OnLevelStateChanged(Level level, Level.State prevState, Level.State newState)
    {
      if (newState == Level.State.Playing)
      {
        this.OnLevelEnteredPlay(level);
        return;
      }
      if (newState != Level.State.Unloading)
        return;
      this.OnLevelUnloading(level);
    }

    private void OnLevelEnteredPlay(Level level)
    {
      GeoLevelController componentInChildren =
        level.GetComponentInChildren<GeoLevelController>();
      Transform sunSystem = componentInChildren.SceneReferences.SunSystem;
      // Transform.Find searches by child name and returns null when no child has that name.
      this._seasonRotation = sunSystem.Find("SeasonRotation");
      this._dayNightRotation = this._seasonRotation.Find("DayNightRotation");
      this._levelTiming = componentInChildren.Timing;
    }

    private void OnLevelUnloading(Level level) => this._levelTiming = (Timing) null;
  }
}
