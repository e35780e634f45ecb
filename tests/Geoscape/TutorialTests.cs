using Tests.Common;
using Xunit;

namespace Tests.Geoscape
{
    [Collection("EngineLoop")]
    public class TutorialTests
    {
        [Fact]
        public void ANewGameWithTheTutorialShowsEachStepsPopUpAndItsNextObjective()
        {
            using var session = new PlayerSession();
            session.Start();
            string start = session.Run("click AcceptButton", "wait 10", "click OKButton", "wait 10",
                "click GameModeButton(Clone)", "wait 5", "click StartButton", "wait 90", "click ExitButton", "wait 3", "screen");
            Assert.Contains("\"THE GEOSCAPE\" \"This is the Geoscape", start);

            string geoscape = session.Run("click ConfirmButton", "wait 3", "screen");
            Assert.Contains("Completed tutorial step 'Geoscape'", geoscape);
            Assert.Contains("GeoObjectivesPrimaryObjectivesElementPrefab \"Open the Phoenix base\"", geoscape);
            Assert.DoesNotContain("Exception", start + geoscape);
        }
    }
}
