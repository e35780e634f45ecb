/*
 * Holds the view, level controller, input controller and camera manager that every home-screen
 * state reads.
 */
using Base.Cameras;
using PhoenixPoint.Common.Levels;

namespace PhoenixPoint.Home.View;

public class HomeScreenViewContext
{
    public HomeScreenView View;

    public MenuLevelController Level;

    public Base.Input.InputController Input;

    public CameraManager CameraManager;
}
