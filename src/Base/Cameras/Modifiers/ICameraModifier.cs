/*
 * Interface with an Activate that takes an ActionCam and a parameterless Deactivate.
 */
namespace Base.Cameras.Modifiers
{
    public interface ICameraModifier
    {
        void Activate(ActionCam actionCam);

        void Deactivate();
    }
}
