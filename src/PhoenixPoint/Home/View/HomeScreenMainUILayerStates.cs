namespace PhoenixPoint.Home.View
{
    /// <summary>
    /// Names of the home screen's main UI layer states.
    /// </summary>
    public static class HomeScreenMainUILayerStates
    {
        public const string MainMenu = "MainMenu";

        public const string NewGeoscapeGameSettings = "NewGeoscapeGameSettings";

        public const string SystemCanvas = "SystemCanvas";

        public const string TelemetryInformation = "TelemetryInformation";

        public const string UserLogin = "UserLogin";
    }
}
