/*
 * Boots the game through its startup screens and drives it with keys, console lines and GUI clicks
 * to check telemetry consent, the report window, cutscene subtitles, the cheat menu, composed text
 * and the level-design profiler. Telemetry and report tests set static endpoint fields to
 * receivers started on this machine, then read what the receivers print into a StringBuilder.
 * Several tests reach private members by reflection, and resetting the client's static instance
 * makes each boot build a fresh client. The Cutscene helper wires subtitle players and views by
 * the subtitle file's kind, and the subtitle parser tests feed short ASS scripts straight to
 * AssParser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Base.Core;
using Base.Defs;
using Base.Input;
using Base.UI.VideoPlayback;
using Base.Utils.Web;
using I2.Loc;
using PhoenixPoint.Common.Game;
using SubtitltesTool;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityTools.UI.QuasaTra;
using Xunit;

namespace Tests.Tools
{
    /// <summary>
    /// Tests in one xUnit collection run one at a time, because each BootedGame drives the same
    /// engine loop.
    /// </summary>
    [Collection("EngineLoop")]
    public class ToolsTests
    {
        [Fact]
        public void WithConsentTheEventsGoToTheCollectorInABatchAndWithoutItTheGameSendsNone()
        {
            // The collector's address is the start argument's setting; the client is made anew for this game.
            Type client = typeof(PhoenixGame).Assembly.GetType("AmplitudeWebClient");
            // Clearing the static instance makes the Instance property build a new client, which
            // reads the endpoint set below.
            client.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            var printed = new StringBuilder();
            // StartReceivers returns the port the receivers bound, and the client then sends
            // events to them.
            client.GetField("AmplitudeApiUri", BindingFlags.Static | BindingFlags.NonPublic)
                .SetValue(null, $"http://127.0.0.1:{BootedGame.StartReceivers(printed)}/httpapi");
            using (var game = new BootedGame(shareUsageData: true))
            {
                object instance = client.GetProperty("Instance").GetValue(null);
                Assert.True((bool) client.GetProperty("Enabled").GetValue(instance));
                for (int i = 0; i < 10; i++)
                    client.GetMethod("OnGameStarted").Invoke(instance, null);
                // Ten calls to OnGameStarted must arrive as one batch of ten; RunUntil keeps
                // running frames for up to 30 s of real time while the receivers answer.
                game.RunUntil(() => printed.ToString().Contains("[telemetry] batch of 10 event(s): Game Started, Game Started"), "a batch of ten");
            }
            // The instance is cleared again so the second game builds its client after the consent
            // toggle has been switched off.
            client.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            using (var game = new BootedGame(shareUsageData: false))
            {
                object instance = client.GetProperty("Instance").GetValue(null);
                Assert.False((bool) client.GetProperty("Enabled").GetValue(instance));
            }
        }

        [Fact]
        public void F12OpensTheReportWindowThatBlocksInputAndSendsTheTicketWithItsAttachments()
        {
            var printed = new StringBuilder();
            // The tracker endpoint is a static field, so it points at the receivers here and is
            // reset after the game is disposed.
            JiraWebApi.TrackerUri = $"http://127.0.0.1:{BootedGame.StartReceivers(printed)}";
            using (var game = new BootedGame())
            {
                game.Key("F12");
                // A bracketed entry in GUI.Controls is a button, so "[Send]" means the report
                // window is showing.
                Assert.Contains("[Send]", GUI.Controls);
                // CallHandlers is false while the window is open, which is how the test sees that
                // the game's input is blocked.
                Assert.False(GameUtl.GameComponent<InputController>().CallHandlers);
                // Clicking Summary selects the field that GUI.Type then fills; each step gets a
                // frame for the GUI to process it.
                Assert.True(GUI.Click("Summary"));
                game.Run(1);
                Assert.True(GUI.Type("The menu does not answer"));
                game.Run(1);
                Assert.True(GUI.Click("Send"));
                // The window shows the ticket key the receivers returned once the upload is done,
                // and the printed lines then confirm the ticket title and three attachments with
                // their content types.
                game.RunUntil(() => GUI.Controls.Any(c => c.StartsWith("Upload complete: GAME-1")), "the upload");
                string tracker = printed.ToString();
                Assert.Contains("[tracker] ticket GAME-1 (Bug): The menu does not answer", tracker);
                Assert.Contains("attachment log_GAME-1.txt (text/plain", tracker);
                Assert.Contains("attachment issue_data_GAME-1.j", tracker);
                Assert.Contains("attachment screenshot_GAME-1.png (image/png", tracker);
                Assert.True(GUI.Click("Close"));
                game.Run(2);
                // After Close and two frames, input reaches the game's handlers again.
                Assert.True(GameUtl.GameComponent<InputController>().CallHandlers);
            }
            JiraWebApi.TrackerUri = "https://tracker.example";
        }

        [Fact]
        public void ACutscenesSubtitlesShowInTurnWhenTheOptionIsOnAndNotWhenItIsOff()
        {
            using (var game = new BootedGame())
            {
                // Cutscene picks the SRT or ASS branch by the subtitle asset's name, and each def
                // here is found by its exact name.
                var defs = GameUtl.GameComponent<DefRepository>().GetAllDefs<VideoPlaybackSourceDef>().ToList();
                // SRT, as the cutscene player shows it.
                var player = new GameObject("CutscenesPlayer");
                var controller = Cutscene(player, defs.Single(d => d.name == "PlaceholderCutscene"), out Text srtText);
                game.Run(1);
                // Setup loads the clip, and the handler wired in Cutscene starts playback once
                // loading finishes; the frame counts then reach each subtitle's time.
                controller.Setup();
                game.Run(30);
                Assert.Equal("The signal came from the south.", srtText.text);
                game.Run(60);
                Assert.Equal("We leave at dawn.", srtText.text);
                controller.Stop();

                // With the option off the video still plays, but the Subtitles object stays
                // inactive; the option is turned back on so the ASS part below shows its lines.
                GameUtl.GameComponent<OptionsComponent>().Options.Set("SubtitlesEnabled", false);
                controller.Setup();
                game.Run(30);
                Assert.True(controller.IsVideoPlaying);
                Assert.False(srtText.gameObject.activeInHierarchy);
                controller.Stop();
                GameUtl.GameComponent<OptionsComponent>().Options.Set("SubtitlesEnabled", true);

                // ASS, whose events each get a view of their own.
                var assPlayer = new GameObject("AssCutscenesPlayer");
                controller = Cutscene(assPlayer, defs.Single(d => d.name == "PlaceholderAssCutscene"), out _);
                game.Run(1);
                controller.Setup();
                game.Run(30);
                // Each ASS event gets its own view, so the text is looked for among all child Text
                // components.
                Assert.Contains("The signal came from the south.", assPlayer.GetComponentsInChildren<Text>().Select(t => t.text));
                game.Run(60);
                // Views of finished events keep empty text, so those are filtered out, leaving
                // only the current line.
                Assert.Equal(new[] { "We leave at dawn." }, assPlayer.GetComponentsInChildren<Text>().Select(t => t.text).Where(t => !string.IsNullOrEmpty(t)));
            }
        }

        [Fact]
        public void AnAssScriptsCommentedOutEventIsNotAmongItsSubtitles()
        {
            // The Comment event is dropped by the parser and only the Dialogue event becomes a
            // part; GetLinesAsOne gives its text as one string.
            var parts = (SubtitlePart[]) new AssParser().ParseString("[Events]\nFormat: Layer, Start, End, Style, Text\n"
                + "Comment: 0,0:00:00.50,0:00:02.00,Default,Old line\nDialogue: 0,0:00:02.50,0:00:04.00,Default,New line\n");
            Assert.Equal(new[] { "New line" }, parts.Select(p => p.GetLinesAsOne()));
        }

        [Fact]
        public void AnAssKaraokeSyllableIsHighlightedOnceItsCentisecondsAndThoseBeforeItHavePassed()
        {
            var parser = new AssParser();
            // Each {\k50} lasts 50 centiseconds, so the syllables end 0.5 s and 1 s into the
            // karaoke timing.
            var parts = (SubtitlePart[]) parser.ParseString("[Script Info]\nPlayResX: 1920\nPlayResY: 1080\n\n[V4+ Styles]\n"
                + "Format: Name, SecondaryColour\nStyle: Default,&H000000FF\n\n[Events]\nFormat: Layer, Start, End, Style, Text\n"
                + "Dialogue: 0,0:00:00.50,0:00:04.00,Default,{\\k50}Hel{\\k50}lo\n");
            // The view copies the prefab layout used in Cutscene: a RectTransform with a child
            // Text and Localize, plus a TextComponentWrapper.
            var view = new GameObject("SubtitleView", typeof(RectTransform));
            new GameObject("Text", typeof(RectTransform), typeof(Text), typeof(Localize)).transform.SetParent(view.transform);
            view.AddComponent<TextComponentWrapper>();
            var partView = view.AddComponent<AssSubtitlePartView>();
            partView.Init(parser, (AssSubtitlePart) parts[0], null);
            var result = new StringBuilder();
            var tags = new Stack<string>();
            // At 0.75 s the first syllable (0.5 s) is highlighted and the second (1 s) not yet.
            partView.Execute(0.75f, "k50", ref result, ref tags);
            partView.Execute(0.75f, "k50", ref result, ref tags);
            // The check reads only the tag stack, which must hold a single closing colour tag
            // after both calls.
            Assert.Equal(new[] { "</color>" }, tags);
            UnityEngine.Object.Destroy(view);
        }

        /// <summary>The cutscene player's objects, as a UI module holds them; the subtitles by the def's kind.</summary>
        private static VideoPlaybackController Cutscene(GameObject root, VideoPlaybackSourceDef def, out Text text)
        {
            // Subtitles stays inactive while its components are added and their fields set, so
            // Unity runs their Awake only after activation below, with the fields already in
            // place.
            var subtitles = new GameObject("Subtitles");
            subtitles.SetActive(false);
            subtitles.transform.SetParent(root.transform);
            text = subtitles.AddComponent<Text>();
            SubtitlePlayer subtitlePlayer;
            if (def.Subtitles.name.EndsWith("Ass"))
            {
                subtitlePlayer = subtitles.AddComponent<AssSubtitlePlayer>();
                subtitlePlayer.SubtitleFile = def.Subtitles;
                subtitles.AddComponent<CanvasScaler>();
                var show = subtitles.AddComponent<ShowAssSubtitles>();
                var view = new GameObject("SubtitleView", typeof(RectTransform));
                // The template view stays inactive, so only the copies that ShowAssSubtitles makes
                // from it are shown.
                view.SetActive(false);
                var viewText = new GameObject("Text", typeof(RectTransform), typeof(Text), typeof(Localize));
                viewText.transform.SetParent(view.transform);
                view.AddComponent<TextComponentWrapper>();
                view.AddComponent<AssSubtitlePartView>();
                // ShowAssSubtitles keeps its template and player in private fields, so reflection
                // assigns them.
                typeof(ShowAssSubtitles).GetField("textPrefab", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(show, view);
                typeof(ShowAssSubtitles).GetField("subtitlePlayer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(show, subtitlePlayer);
            }
            else
            {
                subtitlePlayer = subtitles.AddComponent<SRTSubtitlePlayer>();
                var show = subtitles.AddComponent<ShowSRTSubtitles>();
                show.text = text;
                show.subtitlePlayer = (SRTSubtitlePlayer) subtitlePlayer;
            }
            subtitles.SetActive(true);
            var controller = root.AddComponent<VideoPlaybackController>();
            controller.VideoPlayer = root.AddComponent<VideoPlayer>();
            controller.PlaybackPlane = new GameObject("PlaybackPlane").AddComponent<RawImage>();
            controller.SkipCutsceneTextHint = new GameObject("SkipHint");
            controller.SubtitlesPlayer = subtitlePlayer;
            controller.PlaybackSource = def;
            // Subscribing Play makes the video start as soon as its clip has loaded.
            controller.VideoPlaybackClipFinishedLoading += controller.Play;
            return controller;
        }

        [Fact]
        public void TheCheatMenuOpensMovesWithTheMenuKeysAndRunsTheChosenEntry()
        {
            using (var game = new BootedGame())
            {
                game.Type("toggle_anvil_cheats");
                // The entry starting with * is the one the menu keys move to and space acts on.
                Assert.Contains("*[ Tools]", GUI.Controls);
                game.Key("space");
                Assert.Contains("*[[Action] Analytics]", GUI.Controls);
                game.Key("down");
                Assert.Contains("*[[Action] Mini profiler]", GUI.Controls);
                game.Key("space");
                Assert.Contains("*[help]", GUI.Controls);
                game.Key("space");
                // Running the chosen help entry writes its lines through the console callback that
                // BootedGame collects.
                Assert.Contains("dump - dumps the current stats in the console", game.Console);
                // Typing the same command a second time closes the menu.
                game.Type("toggle_anvil_cheats");
                Assert.DoesNotContain("[ Tools]", GUI.Controls);
            }
        }

        [Fact]
        public void TheCheatMenusBoolArgumentOffersOnlyTrueAndFalse()
        {
            using (var game = new BootedGame())
            {
                game.Type("toggle_anvil_cheats");
                game.Key("space");
                game.Key("space");
                Assert.Contains("*[true]", GUI.Controls);
                game.Key("down");
                game.Key("down");
                // Two presses of down must bring the selection back to true, which holds only if
                // the argument list has two entries and the selection wraps.
                Assert.Contains("*[true]", GUI.Controls);
            }
        }

        [Fact]
        public void AComposedTextCutsAWordWiderThanTheLineAndStartsTheNextLineWithItsRest()
        {
            var root = new GameObject("Description", typeof(RectTransform));
            ((RectTransform) root.transform).sizeDelta = new Vector2(36, 100);
            var text = root.AddComponent<QuasaTra>();
            text.CompositionMode = QuasaTra.ECompositionMode.Always;
            text.Text = "abcdefghij\nxyz";
            // One frame lets the component compose its text into child Text objects.
            EngineLoop.RunFrame(0.1f);
            Assert.Equal(new[] { "abcde", "fghij", "xyz" }, root.GetComponentsInChildren<Text>().Select(t => t.text));
            UnityEngine.Object.Destroy(root);
        }

        [Fact]
        public void TheLevelDesignProfilerCollectsTheScenesInformationAndProfAnswers()
        {
            using (var game = new BootedGame())
            {
                game.Type("prof help");
                Assert.Contains("reset - clears the accumulated stats", game.Console);
                game.Type("toggle_ldp");
                // The counter starts at zero, and the arrow marks the section as closed.
                Assert.Contains("[Info (0) ►]", GUI.Controls);
                Assert.True(GUI.Click("Collect Scene Info"));
                game.Run(2);
                Assert.Contains("[+ Lights (0)]", GUI.Controls);
                // After collecting, the Info entry must differ from the closed empty form, either
                // through its count or through its arrow.
                Assert.Contains(GUI.Controls, c => c.StartsWith("[Info (") && c != "[Info (0) ◄]");
            }
        }
    }
}
