/*
 * Plays geoscape sound cues by posting events from the GeoscapeSoundDef on this object. InitSound
 * hooks vehicle arrival, travel start and pause changes, and the other handlers are called from
 * outside. Each handler does nothing until SetEnabled(true), warns and returns if the def is
 * missing, and skips events that fail IsValid. Start and stop sounds are paired through a set of
 * travelling vehicles. A log entry can have one sound queued, which plays when its message is
 * shown.
 */
using System.Collections.Generic;

using Base.Core;

using PhoenixPoint.Common.Levels;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.View;
using PhoenixPoint.Geoscape.View.ViewControllers;
using PhoenixPoint.Geoscape.View.ViewStates;

namespace PhoenixPoint.Geoscape.Levels;

public class GeoscapeSound : GamestateSound
{
    private bool _enabled;
    /// <summary>
    /// Starts true, so a first report of paused plays nothing and only a change to unpaused plays
    /// the resume sound.
    /// </summary>
    private bool _isPaused = true;
    /// <summary>
    /// Vehicles whose start sound has played but whose stop sound has not; this keeps each trip to
    /// one start sound and one stop sound.
    /// </summary>
    private HashSet<GeoVehicle> _travellingVehicles = new HashSet<GeoVehicle>();

    /// <summary>
    /// At most one pending sound per log entry; PlayMessageSoundEvent posts it and then drops it.
    /// </summary>
    private Dictionary<GeoscapeLogEntry, AK.Wwise.Event> _statusSounds = new Dictionary<GeoscapeLogEntry, AK.Wwise.Event>();

    /// <summary>
    /// Cast of the base def; it is null when the def is missing or of another type, which each
    /// handler checks.
    /// </summary>
    public new GeoscapeSoundDef GeoscapeSoundDef
    {
        get
        {
            return base.SoundDef as GeoscapeSoundDef;
        }
    }

    public void InitSound(GeoscapeViewContext context)
    {
        // Without the def or the view nothing is subscribed, so the event-driven sounds never
        // play.
        if (GeoscapeSoundDef == null)
        {
            UnityEngine.Debug.LogError("GeoscapeSoundDef not found!", this);
            return;
        }

        if (context.View == null)
        {
            UnityEngine.Debug.LogError("GeoscapeView component not found!", this);
            return;
        }

        context.View.FactionVehicleArrived += OnVehicleArrived;
        context.View.FactionVehicleTravelStarted += OnVehicleTravelStarted;

        context.Level.Timing.OnPausedEvent += OnPausedHandler;
    }

    public void SetEnabled(bool enabled)
    {
        this._enabled = enabled;
    }

    public void OnVehicleSelected()
    {
        if (!_enabled)
        {
            return;
        }

        if (GeoscapeSoundDef == null)
        {
            UnityEngine.Debug.LogWarning("GeoscapeSoundDef not found!", this);
            return;
        }

        if (!GeoscapeSoundDef.SelectVehicleSound.IsValid())
        {
            return;
        }

        GeoscapeSoundDef.SelectVehicleSound.Post(gameObject);
    }

    public void OnBaseSelected()
    {
        if (!_enabled)
        {
            return;
        }

        if (GeoscapeSoundDef == null)
        {
            UnityEngine.Debug.LogWarning("GeoscapeSoundDef not found!", this);
            return;
        }

        if (!GeoscapeSoundDef.SelectBaseSound.IsValid())
        {
            return;
        }

        GeoscapeSoundDef.SelectBaseSound.Post(gameObject);
    }

    public void OnScannerStarted()
    {
        if (!_enabled)
        {
            return;
        }

        if (GeoscapeSoundDef == null)
        {
            UnityEngine.Debug.LogWarning("GeoscapeSoundDef not found!", this);
            return;
        }

        if (!GeoscapeSoundDef.ScannerStarted.IsValid())
        {
            return;
        }

        GeoscapeSoundDef.ScannerStarted.Post(gameObject);
    }

    private void OnPausedHandler(Base.Core.Timing timing, bool paused)
    {
        if (!_enabled)
        {
            return;
        }

        if (GeoscapeSoundDef == null)
        {
            UnityEngine.Debug.LogWarning("GeoscapeSoundDef not found!", this);
            return;
        }

        // Repeated reports of the same state are ignored. The state is updated only while sound is
        // enabled and the def exists, so a change made while disabled is picked up on the next
        // report.
        if (_isPaused == paused)
        {
            return;
        }

        _isPaused = paused;

        if (paused)
        {
            if (GeoscapeSoundDef.TimerPausedSound.IsValid())
            {
                GeoscapeSoundDef.TimerPausedSound.Post(gameObject);
            }
            return;
        }

        if (GeoscapeSoundDef.TimerResumedSound.IsValid())
        {
            GeoscapeSoundDef.TimerResumedSound.Post(gameObject);
        }
    }

    public void OnVehicleTravelStarted(GeoVehicle vehicle)
    {
        if (!_enabled)
        {
            return;
        }

        if (GeoscapeSoundDef == null)
        {
            UnityEngine.Debug.LogWarning("GeoscapeSoundDef not found!", this);
            return;
        }

        // A vehicle is tracked only when the start sound actually plays. A trip begun while
        // disabled, or with an invalid start event, therefore gets no stop sound either.
        if (!GeoscapeSoundDef.VehicleMoveStartSound.IsValid())
        {
            return;
        }

        // A second travel start before arrival does not replay the sound.
        if (_travellingVehicles.Contains(vehicle))
        {
            return;
        }

        _travellingVehicles.Add(vehicle);
        GeoscapeSoundDef.VehicleMoveStartSound.Post(gameObject);
    }

    public void OnNewMission(GeoMission mission)
    {
        if (!_enabled)
        {
            return;
        }

        if (GeoscapeSoundDef == null)
        {
            UnityEngine.Debug.LogWarning("GeoscapeSoundDef not found!", this);
            return;
        }

        if (!GeoscapeSoundDef.NewMissionAvailable.IsValid())
        {
            return;
        }

        GeoscapeSoundDef.NewMissionAvailable.Post(gameObject);
    }

    public void OnSiteReveal(GeoSite site)
    {
        if (!_enabled)
        {
            return;
        }

        if (GeoscapeSoundDef == null)
        {
            UnityEngine.Debug.LogWarning("GeoscapeSoundDef not found!", this);
            return;
        }

        if (!GeoscapeSoundDef.NewLocationAvailable.IsValid())
        {
            return;
        }

        GeoscapeSoundDef.NewLocationAvailable.Post(gameObject);
    }

    public void OnPOIFound()
    {
        if (!_enabled)
        {
            return;
        }

        if (GeoscapeSoundDef == null)
        {
            UnityEngine.Debug.LogWarning("GeoscapeSoundDef not found!", this);
            return;
        }

        if (!GeoscapeSoundDef.SitePOIFound.IsValid())
        {
            return;
        }

        GeoscapeSoundDef.SitePOIFound.Post(gameObject);
    }

    public void OnSiteSelected()
    {
        if (!_enabled)
        {
            return;
        }

        if (GeoscapeSoundDef == null)
        {
            UnityEngine.Debug.LogWarning("GeoscapeSoundDef not found!", this);
            return;
        }

        if (GeoscapeSoundDef.SiteClick.IsValid())
        {
            GeoscapeSoundDef.SiteClick.Post(gameObject);
        }
    }

    public void OnSiteHover()
    {
        if (!_enabled)
        {
            return;
        }

        if (GeoscapeSoundDef == null)
        {
            UnityEngine.Debug.LogWarning("GeoscapeSoundDef not found!", this);
            return;
        }

        if (GeoscapeSoundDef.SiteHover.IsValid())
        {
            GeoscapeSoundDef.SiteHover.Post(gameObject);
        }
    }

    private void OnVehicleArrived(GeoVehicle vehicle, bool justPassing)
    {
        if (!_enabled)
        {
            return;
        }

        if (GeoscapeSoundDef == null)
        {
            UnityEngine.Debug.LogWarning("GeoscapeSoundDef not found!", this);
            return;
        }

        if (!GeoscapeSoundDef.VehicleMoveStopSound.IsValid())
        {
            return;
        }

        // The justPassing flag is not consulted. The first call after a tracked start plays the
        // stop sound and clears the vehicle, and later calls do nothing.
        if (!_travellingVehicles.Contains(vehicle))
        {
            return;
        }

        _travellingVehicles.Remove(vehicle);
        GeoscapeSoundDef.VehicleMoveStopSound.Post(gameObject);
    }

    public void QueueSound(GeoscapeLogEntry entry, AK.Wwise.Event @event)
    {
        // A null or invalid event queues nothing, so the entry later plays no sound.
        if (@event == null || !@event.IsValid())
        {
            return;
        }

        // A duplicate entry keeps the sound queued first and drops the new one, with a warning.
        if (_statusSounds.TryGetValue(entry, out AK.Wwise.Event existingEvent))
        {
            UnityEngine.Debug.LogWarning("Sound " + @event.Name + " for event " + entry.Text.LocalizeEnglish() + " has been added already!");
            _statusSounds[entry] = existingEvent;
            return;
        }

        _statusSounds.Add(entry, @event);
    }

    private AK.Wwise.Event GetSoundEvent(GeoscapeLogEntry entry)
    {
        if (_statusSounds.TryGetValue(entry, out AK.Wwise.Event @event))
        {
            return @event;
        }

        return null;
    }

    private bool RemoveSoundEvent(GeoscapeLogEntry entry)
    {
        return _statusSounds.Remove(entry);
    }

    public void PlayMessageSoundEvent(GeoscapeLogEntry entry, UnityEngine.GameObject go = null)
    {
        // Posts on the given object, or on this one when none is passed.
        go = go ?? gameObject;

        var statusSound = GetSoundEvent(entry);

        if (statusSound != null)
        {
            statusSound.Post(go);
            // Removing the entry after posting makes each queued sound play at most once.
            RemoveSoundEvent(entry);
        }
    }
}
