/*
 * Checks that settings changed through the options menu are saved, read back at the next launch
 * and applied to the engine. It also checks that opening the options inside a battle, before the
 * usage-data choice, leaves that choice unanswered. Finally, it checks that the gamepad scheme
 * button opens the mapping view.
 */
using UnityEngine;
using Xunit;

namespace Tests.Common
{
    [Collection("EngineLoop")]
    public class OptionsTests
    {
        [Fact]
        public void TheOptionsSetAtThePlayerAreSavedReadBackAtTheNextLaunchAndApplied()
        {
            using var session = new PlayerSession();
            session.Start();
            // The preset picker's next arrow with Apply changes graphics quality, and the two
            // toggles turn telemetry and subtitles off.
            session.Run("click AcceptButton", "click OKButton", "setvolume Music 0.3", "click OptionsButton",
                "click GraphicsTab", "click GraphicsPresetPicker/NextArrow", "click ApplyButton",
                "click GameplayTab", "click CollectTelemetryDataToggle", "click InterfaceTab", "click SubtitlesEnabledToggle",
                "click CloseButton");
            // The options' save is spread over frames, and cutting it short would lose the changes
            // at the next launch.
            session.RunWhileSaving();

            string launch = session.Start();
            string options = session.Run("click OptionsButton", "click GraphicsTab", "screen", "click GameplayTab", "screen",
                "click InterfaceTab", "screen");

            Assert.Contains("Wwise: MusicVolume = 0.3", launch);
            // The picked preset must reach the engine's quality level, not only the menu's label.
            Assert.Equal(3, QualitySettings.GetQualityLevel());
            Assert.Contains("CentralButton \"Very High\"", options);
            Assert.Contains("CollectTelemetryDataToggle (off)", options);
            Assert.Contains("SubtitlesEnabledToggle (off)", options);
        }

        [Fact]
        public void OpeningTheOptionsBeforeTheUsageDataChoiceLeavesItUnanswered()
        {
            using var session = new PlayerSession();
            // Starting at a battle's scene skips the main menu, so the usage-data choice is never
            // made before the options open.
            session.StartBattle();
            session.Run("key escape", "wait 5", "click OptionsButton", "wait 5", "click CloseButton", "wait 5");

            session.Start();
            // At the next launch, once the licence is accepted, the choice must still be shown
            // with its toggle on.
            string menu = session.Run("click AcceptButton", "screen");

            Assert.Contains("Toggle SettingButton (on) \"Share usage data\"", menu);
        }

        [Fact]
        public void TheGamepadSchemeButtonShowsTheGamepadMapping()
        {
            using var session = new PlayerSession();
            session.Start();
            string options = session.Run("click AcceptButton", "click OKButton", "click OptionsButton", "click InterfaceTab",
                "click ShowGamepadSchemeButton", "screen");

            // The mapping view lists its geoscape button.
            Assert.Contains("GeoscapeMappingButton \"GEOSCAPE\"", options);
        }
    }
}
