/*
 * Follows one soldier from a new game through levelling, buying abilities and a second class on
 * the progression screen, and then into a tactical battle where those choices must show. The
 * soldier is read straight from the Phoenix faction's first vehicle, so its progression data can
 * be compared with what the UI clicks changed. The same soldier is found again in battle as the
 * one actor with the Quick Move ability.
 */
using System.Linq;
using Base.Core;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Levels;
using Tests.Common;
using Xunit;

namespace Tests.Geoscape
{
    [Collection("EngineLoop")]
    public class ProgressionTests
    {
        [Fact]
        public void ASoldierLevelledUpBuysAssaultAbilitiesAndASecondClassAndUsesThemInBattle()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");
            GeoCharacter soldier = GameUtl.CurrentLevel().GetComponent<GeoLevelController>().PhoenixFaction.Vehicles.First().Characters.First();
            // Three personal abilities are drawn into the seven-level personal track.
            AbilityTrack personal = soldier.Progression.AbilityTracks.Single(t => t.Source == AbilityTrackSource.Personal);
            Assert.Equal(7, personal.AbilitiesByLevel.Length);
            Assert.Equal(3, personal.AbilitiesByLevel.Count(s => s.Ability != null));

            // 1000 experience must bring the soldier to level 5 with 80 skill points to spend.
            session.Run("click ExitButton", "wait 5", "give_xp 1000", "wait 5");
            Assert.Equal(5, soldier.LevelProgression.Level);
            Assert.Equal(80, soldier.Progression.SkillPoints);
            // Level 2 (Quick Move) and level 3 (Sharpshooter), 10 points each; level 4 opens the second class for 20.
            string output = session.Run("click Button#1", "wait 5", "click ProgressButton", "wait 5",
                "click Level2", "wait 5", "click ConfirmButton", "wait 5", "click Level3", "wait 5", "click ConfirmButton", "wait 5",
                "click Level4", "wait 5", "click SpecializationOption1", "wait 5", "screen");
            Assert.Contains("\"Assault / Sniper\"", output);
            // 80 points minus 10, 10 and 20 for the three purchases leaves 40.
            Assert.Equal(40, soldier.Progression.SkillPoints);
            Assert.Contains(soldier.Progression.Abilities, a => a.name == "QuickMove_AbilityDef");
            Assert.Contains(soldier.Progression.Abilities, a => a.name == "Sharpshooter_AbilityDef");
            Assert.Contains(soldier.Progression.Abilities, a => a.name == "Sniper_ClassProficiency_AbilityDef");

            session.Run("click CloseButton", "wait 5", "key escape", "wait 5");
            // RunUntil waits for the character-selected state before the mission commands, then a
            // scavenging mission is created and launched.
            session.RunUntil("Entering UI state UIStateCharacterSelected", "click Site_Exploration", "create_mission scavenging", "launch_mission");
            session.RunUntilTheCameraStands();
            TacticalLevelController battle = GameUtl.CurrentLevel().GetComponent<TacticalLevelController>();
            // Single throws unless exactly one actor carries an ExtraMoveAbility, and that actor
            // is taken as the levelled soldier.
            TacticalActor actor = battle.Map.GetActors<TacticalActor>(null).Single(a => a.GetAbility<ExtraMoveAbility>() != null);
            Assert.Equal(new[] { "Assault", "Sniper" }, actor.ClassViewElementDefs.Select(v => v.DisplayName2.Localize()));
            // The passive adds its 10% to the accuracy.
            Assert.Equal(0.1f, actor.CharacterStats.Accuracy.Value, 3);

            // After a short move, Quick Move from the ability bar gives back action points for 2 Willpower.
            if (battle.View.SelectedActor != actor)
            {
                // Tab moves the selection on when the battle starts with another soldier selected.
                session.Run("key tab", "wait 10");
            }
            Assert.Same(actor, battle.View.SelectedActor);
            // Two clicks on one ground point and 150 waits must complete a short move, which
            // leaves fewer than the full 14 action points.
            session.Run("click -3.5 0 -0.5", "wait 5", "click -3.5 0 -0.5", "wait 150");
            Assert.True(actor.CharacterStats.ActionPoints.Value < 14f);
            output = session.Run("click QuickMove_AbilityDef", "wait 10", "click ConfirmationAbilityButton", "wait 60");
            Assert.Contains("QuickMove_AbilityDef of type ExtraMoveAbility activated", output);
            // After activation, action points are back at 14 and Willpower reads 6.
            Assert.Equal(14f, actor.CharacterStats.ActionPoints.Value);
            Assert.Equal(6f, actor.CharacterStats.WillPoints.Value);
        }
    }
}
