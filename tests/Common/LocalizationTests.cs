using Xunit;

namespace Tests.Common
{
    [Collection("EngineLoop")]
    public class LocalizationTests
    {
        [Fact]
        public void SwitchingTheLanguageChangesTheTextsOnScreenAndAnUnknownOneKeepsIt()
        {
            using var session = new PlayerSession();
            session.Start();
            try
            {
                Assert.Contains("German", session.Run("languages"));

                string german = session.Run("set_language German", "screen");
                Assert.Contains("Button AcceptButton \"AKZEPTIEREN\"", german);

                Assert.Contains("language not supported!", session.Run("set_language Klingon"));
                Assert.Contains("curr language: German", session.Run("languages"));

                string english = session.Run("next_language", "screen");
                Assert.Contains("Button AcceptButton \"ACCEPT\"", english);
            }
            finally
            {
                session.Run("set_language English");
            }
        }
    }
}
