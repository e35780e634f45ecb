/*
 * Gives the aircraft an Armadillo, launches a scavenging mission and plays it: the vehicle is
 * selected by its actor name, moved to a map point, and fires its burst at the alien. After the
 * battle summary the geoscape must show the Armadillo aboard the first aircraft and alive. The
 * output of every run is gathered into one string so the log checks at the end cover the whole
 * battle.
 */
using System.Linq;
using Base.Core;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels;
using Tests.Common;
using UnityEngine;
using Xunit;

namespace Tests.Mission
{
    [Collection("EngineLoop")]
    public class ArmadilloTests
    {
        [Fact]
        public void TheArmadilloAboardTheAircraftMovesAndFiresInBattleAndIsAboardAgainAfterTheWin()
        {
            using var session = new PlayerSession();
            session.Start();
            // NewGame is called here without the option click that the other files pass.
            session.NewGame();
            string output = session.RunUntil("Entering UI state UIStateCharacterSelected", "give_soldier armadillo",
                "click Site_Exploration", "create_mission scavenging", "launch_mission");

            TacticalLevelController battle = GameUtl.CurrentLevel().GetComponent<TacticalLevelController>();
            // Single() requires exactly one Armadillo actor on the map, found by its actor
            // definition's name.
            TacticalActor armadillo = battle.Map.GetActors<TacticalActor>(null).Single(a => a.TacticalActorDef.name == "Armadillo_TacticalActorDef");
            Assert.Equal(500f, armadillo.Health.Max.EndValue);
            // Clicking the actor's own name must make it the view's selected actor, which the next
            // line checks by reference.
            output += session.Run($"click {armadillo.name}", "wait 10");
            Assert.Same(armadillo, battle.View.SelectedActor);

            // Its burst (3 x 40 through the alien head's armour of 5) kills the 80 HP alien, 10 m away.
            output += session.Run("click -3.5 0 0.5", "wait 5", "click -3.5 0 0.5", "wait 150");
            Assert.True(Vector3.Distance(new Vector3(-3.5f, 0f, 0.5f), armadillo.Pos) < 0.01f, armadillo.Pos.ToString());
            output += session.RunUntil("Entering UI state UIStateBattleSummary", "key f", "wait 10", "click ConfirmationAbilityButton");
            // The logged shot names the Armadillo as shooter, the crabman's head item as target
            // and the Armadillo's gun as source, tying the kill to this vehicle.
            Assert.Contains($"ShootAbility activated by {armadillo.name} at (-3.5, 0.0, 0.5). Parameter: <AbilityTarget: Item: Crabman_Head_ItemDef>. Source: <Item: Armadillo_Gun_WeaponDef>", output);

            output += session.RunUntil("Geoscape UI State: UIStateGeoModal GeoScavengeOutcome", "wait 30", "click ContinueButton");
            Assert.DoesNotContain("killed", output);
            Assert.DoesNotContain("[ERROR]", output);
            Assert.DoesNotContain("Exception", output);
            GeoLevelController level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
            // The Armadillo must come back as a living character of the first aircraft, found by
            // its class definition's name.
            Assert.Contains(level.PhoenixFaction.Vehicles.First().Characters, c => c.ClassDef.name == "Armadillo_CharacterClassDef" && c.IsAlive);
        }
    }
}
