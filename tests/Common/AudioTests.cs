/*
 * Follows Wwise's log lines through a launch, the main menu, console volume commands, the audio
 * options and a new game. It checks that music events follow level changes, that a button sound
 * plays on hover and that mixer volumes take the values set.
 */
using Xunit;

namespace Tests.Common
{
    [Collection("EngineLoop")]
    public class AudioTests
    {
        [Fact]
        public void TheLevelsPlayTheirMusicAsTheyStartAndEndTheButtonsTheirSoundsAndTheMixersTakeTheVolumesOfTheConsoleAndTheAudioOptions()
        {
            using var session = new PlayerSession();
            string start = session.Start();

            Assert.Contains("Wwise: bank Init loaded", start);
            Assert.Contains("Wwise: bank MainMenuMusic loaded", start);
            Assert.Contains("Wwise: event MainMenuMusicStart posted on HomeScreenLevel", start);

            // toggle_volume Master runs twice, muting and then restoring. One of these mixer names
            // finds no mixer, which the last assertion of this block expects.
            string menu = session.Run("click AcceptButton", "click OKButton", "point ExitButton",
                "setvolume Effects 0.5", "toggle_volume Master", "toggle_volume Master", "setvolume Voice 1");

            Assert.Contains("Wwise: event MainMenuEnter posted on ExitButton", menu);
            // The Effects name sets the SFXVolume parameter.
            Assert.Contains("Wwise: SFXVolume = 0.5", menu);
            // Carriage returns are removed so that the \n ends the value, and "0" cannot match
            // inside "0.5".
            Assert.Contains("Wwise: MasterVolume = 0\n", menu.Replace("\r", ""));
            Assert.Contains("Wwise: MasterVolume = 1\n", menu.Replace("\r", ""));
            Assert.Contains("Could not find mixer with this name!", menu);

            // MasterSound in the options mutes master. After the save, the next launch must start
            // with master at 0.
            session.Run("click OptionsButton", "click MasterSound", "click CloseButton");
            session.RunWhileSaving();
            Assert.Contains("Wwise: MasterVolume = 0\n", session.Start().Replace("\r", ""));

            // Starting a game must stop the menu music and start the geoscape's.
            string game = session.Run("click GameModeButton(Clone)", "click GameOptionToggle", "click StartButton", "wait 30");
            Assert.Contains("Wwise: event MainMenuMusicStop posted on HomeScreenLevel", game);
            Assert.Contains("Wwise: event GeoscapeMusicStart posted on GeoscapeLevel", game);
        }
    }
}
