using System.IO;
using System.Linq;
using Base.Core;
using PhoenixPoint.Tactical.Levels;
using Player;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Tactical
{
    [Collection("EngineLoop")]
    public class BattleTests
    {
        [Fact]
        public void ABattleStartedFromItsSceneIsWonWhenTheSoldiersKillTheAlien()
        {
            string root = Directory.CreateTempSubdirectory("player").FullName;
            string previousRoot = Application.rootPath;
            ILogHandler previousLog = Debug.unityLogger.logHandler;
            Directory.CreateSymbolicLink(Path.Combine(root, "Data"), Path.Combine(PlayerHost.FindRootPath(), "Data"));
            var output = new StringWriter();
            try
            {
                var host = new PlayerHost(output);
                host.Start(root, "TacticalFlat");
                // Two bursts of the selected soldier's rifle (3 x 25 through the head's armour of 5) kill the 80 HP alien.
                foreach (string line in new[] { "wait 60", "key f", "wait 10", "click ConfirmationAbilityButton", "wait 200",
                             "key f", "wait 10", "click ConfirmationAbilityButton", "wait 300" })
                {
                    host.HandleLine(line);
                }

                TacticalLevelController level = GameUtl.CurrentLevel().GetComponent<TacticalLevelController>();
                TacticalFaction phoenix = level.Factions.First(f => f.TacticalFactionDef.name == "Phoenix_TacticalFactionDef");
                TacticalFaction aliens = level.Factions.First(f => f.TacticalFactionDef.name == "Alien_TacticalFactionDef");
                Assert.Equal(TacFactionState.Won, phoenix.State);
                Assert.Equal(TacFactionState.Defeated, aliens.State);
                Assert.Contains("Entering UI state UIStateBattleSummary", output.ToString());
            }
            finally
            {
                foreach (GameObject go in Object.FindObjectsOfType<GameObject>().Where(go => go.transform.parent == null))
                {
                    Object.DestroyImmediate(go);
                }
                Debug.unityLogger.logHandler = previousLog;
                Application.rootPath = previousRoot;
                Directory.Delete(root, true);
            }
        }
    }
}
