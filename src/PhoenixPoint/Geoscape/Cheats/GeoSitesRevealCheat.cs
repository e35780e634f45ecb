using Base.Utils.GameConsole;

namespace PhoenixPoint.Geoscape.Cheats
{
    /// <summary>
    /// Console switches that show geoscape sites the viewer has not found: every site, the hidden
    /// ones, or the ones not yet inspected. All are off by default.
    /// </summary>
    public static class GeoSitesRevealCheat
    {
        [ConsoleVariable(Alias = "geo_show_everything", Description = "[bool] Show every geoscape site")]
        public static bool ShowEverything;

        [ConsoleVariable(Alias = "geo_show_hidden_sites", Description = "[bool] Show hidden geoscape sites")]
        public static bool ShowHiddenSites;

        [ConsoleVariable(Alias = "geo_show_unknown_sites", Description = "[bool] Show geoscape sites not yet inspected")]
        public static bool ShowUnknownSites;
    }
}
