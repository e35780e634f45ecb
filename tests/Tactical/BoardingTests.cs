using System.Linq;
using Base.Core;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Levels;
using Tests.Common;
using UnityEngine;
using Xunit;

namespace Tests.Tactical
{
    [Collection("EngineLoop")]
    public class BoardingTests
    {
        private static readonly Vector3 EntryPoint = new Vector3(-1.5f, 0f, -0.5f);

        [Fact]
        public void SoldiersBoardTheArmadilloItCarriesThemAFourthIsRefusedAndOneExitsBesideIt()
        {
            using var session = new PlayerSession();
            session.StartBattle();
            TacticalLevelController battle = GameUtl.CurrentLevel().GetComponent<TacticalLevelController>();
            // The Armadillo spawned 2 m ahead of the entry point; the selected soldier walks there and boards: the first
            // click on the floor shows the Move item, the second on the same point moves.
            session.Run("point -1.5 0 1.5");
            session.Spawn("armadillo px");
            TacticalActor armadillo = battle.Map.GetActors<TacticalActor>(null).Single(a => a.Vehicle != null);
            TacticalActor first = battle.View.SelectedActor;
            TacticalActor fourth = battle.Map.GetActors<TacticalActor>(null).Single(a => a.Vehicle == null && a.TacticalFaction == first.TacticalFaction && a != first);
            session.Run("click -1.5 0 -0.5", "wait 5", "click -1.5 0 -0.5", "wait 150",
                "click EnterVehicle_AbilityDef", "wait 10", "click ConfirmationAbilityButton", "wait 30");
            Assert.True(first.IsMounted, first.Pos.ToString());
            Assert.True(first.IsOffMap);

            // Two soldiers spawned on the entry point board too: the Armadillo holds 3.
            for (int i = 0; i < 2; i++)
            {
                session.Run("point -1.5 0 -0.5");
                session.Spawn("soldier px");
                TacticalActor spawned = battle.Map.GetActors<TacticalActor>(null).Single(a => !a.IsMounted && Vector3.Distance(a.Pos, EntryPoint) < 0.01f);
                session.Run($"click {spawned.name}", "wait 10", "click EnterVehicle_AbilityDef", "wait 10", "click ConfirmationAbilityButton", "wait 30");
                Assert.True(spawned.IsMounted);
            }
            Assert.Equal(3, armadillo.Vehicle.Passengers.Count);

            // The fourth, on the entry point, is not offered the full vehicle.
            string output = session.Run($"click {fourth.name}", "wait 10", "click -1.5 0 -0.5", "wait 5", "click -1.5 0 -0.5", "wait 150", "screen");
            Assert.True(Vector3.Distance(fourth.Pos, EntryPoint) < 0.01f, fourth.Pos.ToString());
            Assert.DoesNotContain("EnterVehicle_AbilityDef", output);
            Assert.Empty(fourth.GetAbility<EnterVehicleAbility>().GetTargets());

            // The Armadillo drives 3 m with its passengers aboard.
            session.Run($"click {armadillo.name}", "wait 10", "click 1.5 0 1.5", "wait 5", "click 1.5 0 1.5", "wait 150");
            Assert.True(Vector3.Distance(new Vector3(1.5f, 0f, 1.5f), armadillo.Pos) < 0.01f, armadillo.Pos.ToString());
            Assert.All(armadillo.Vehicle.Passengers, p => Assert.Equal(armadillo.Pos.x, p.Pos.x, 2));

            // On the next turn the first passenger, selected first, exits to the entry point beside it.
            session.RunUntil("Changing turn to \"Phoenix\" | Turn 2", "key backspace");
            output = session.Run("wait 10") + session.RunUntilTheCameraStands() + session.Run("click ExitVehicle_AbilityDef", "wait 30", "click 1.5 0 -0.5", "wait 60");
            Assert.False(first.IsMounted);
            Assert.True(Vector3.Distance(new Vector3(1.5f, first.Pos.y, -0.5f), first.Pos) < 0.01f, first.Pos.ToString());
            Assert.Equal(2, armadillo.Vehicle.Passengers.Count);
            Assert.DoesNotContain("Exception", output);
        }
    }
}
