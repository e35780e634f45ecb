using Base.Cameras;

namespace PhoenixPoint.Geoscape.Cameras
{
    /// <summary>
    /// Director parameters of the geoscape camera; InstantChase moves the camera to the target at
    /// once instead of flying there.
    /// </summary>
    public class GeoCamDirectorParams : CameraDirectorParams
    {
        public bool InstantChase;
    }
}
