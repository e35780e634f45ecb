/*
 * Holds the Wwise event for each geoscape sound cue, as an asset created from the Defs/Audio menu.
 * GeoscapeSound reads it through its GeoscapeSoundDef property. A field whose event fails IsValid
 * is skipped when its cue fires, with no error raised.
 */
using Base.Defs;

using UnityEngine;

namespace PhoenixPoint.Geoscape.Levels;

[CreateAssetMenu(fileName = "GeoscapeSoundDef", menuName = "Defs/Audio/GeoscapeSound")]
[DontCreateDefaultDefInstance]
public class GeoscapeSoundDef : PhoenixPoint.Common.Levels.GamestateSoundDef
{
    public AK.Wwise.Event SelectVehicleSound;
    public AK.Wwise.Event SelectBaseSound;
    public AK.Wwise.Event VehicleMoveStartSound;
    public AK.Wwise.Event VehicleMoveStopSound;
    public AK.Wwise.Event TimerPausedSound;
    public AK.Wwise.Event TimerResumedSound;
    public AK.Wwise.Event SiteHover;
    public AK.Wwise.Event SiteClick;
    public AK.Wwise.Event SitePOIFound;
    public AK.Wwise.Event NewLocationAvailable;
    public AK.Wwise.Event NewMissionAvailable;
    public AK.Wwise.Event ScannerStarted;
}
