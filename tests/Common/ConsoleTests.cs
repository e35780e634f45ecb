/*
 * Drives the in-game console by typing lines through a PlayerSession and checks what it prints.
 * The checks cover key bindings, the command history, unknown identifiers, badly formatted
 * arguments, console variables, repeated separators and the profiler's dump.
 */
using System.Text.RegularExpressions;
using Base.Build;
using Xunit;

namespace Tests.Common
{
    [Collection("EngineLoop")]
    public class ConsoleTests
    {
        [Fact]
        public void ALineTypedAtThePlayerRunsItsCommandOrSetsItsVariableAndABoundKeyOrTheHistoryRunsALineAgain()
        {
            using var session = new PlayerSession();
            session.Start();

            // unbind_all comes before the second F5, so that press prints nothing. BackQuote opens
            // the console, UpArrow recalls the last typed line (version) and Return runs it again.
            string output = session.Run("bind \"F5\" \"version\"", "key F5", "list_binds", "unbind_all", "key F5",
                "bogus", "setvolume Music x", "insta_build=true", "insta_build", "insta_build=false", "version", "key BackQuote", "key UpArrow", "key Return", "key Escape", "dmpsch");

            // The version command's output line, and the Multiline anchors count only whole lines
            // equal to it.
            string version = RuntimeBuildInfo.Version + ", " + RuntimeBuildInfo.BuildRepoPath;
            // Once from the bound key, once typed, once again from the history.
            Assert.Equal(3, Regex.Matches(output, "^" + Regex.Escape(version) + "$", RegexOptions.Multiline).Count);
            Assert.Contains("F5 - version", output);
            // An unknown word is reported rather than ignored.
            Assert.Contains("Unknown identifier 'bogus'", output);
            Assert.Contains("Invalid format for argument 2 (volume : Single = x) for command setvolume", output);
            Assert.Contains("[Timing scheduler]", output);
            // Querying insta_build after setting it to true prints its value.
            Assert.Contains("insta_build = True", output);
        }

        [Fact]
        public void ALineWithTwoSeparatorsInARowStillRunsTheCommandAfterThem()
        {
            using var session = new PlayerSession();
            session.Start();

            // The empty command between the separators must not stop the second version, so two
            // lines are expected.
            string output = session.Run("version;;version");

            string version = RuntimeBuildInfo.Version + ", " + RuntimeBuildInfo.BuildRepoPath;
            Assert.Equal(2, Regex.Matches(output, "^" + Regex.Escape(version) + "$", RegexOptions.Multiline).Count);
        }

        [Fact]
        public void TheProfilerDumpPrintsItsTableWhenNoScopeIsRecorded()
        {
            using var session = new PlayerSession();
            session.Start();

            // The reset comes first, so the dump has no scope recorded, and its header must still
            // print.
            string output = session.Run("prof reset", "prof dump");

            Assert.Contains("ID  Calls  Total  Mean", output);
        }
    }
}
