namespace PhoenixPoint.Home.View
{
    /// <summary>
    /// Names of the home screen's input states.
    /// </summary>
    public static class HomeScreenInputStates
    {
        public const string None = "None";

        public const string Menu = "Menu";
    }
}
