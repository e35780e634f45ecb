/*
 * Fights two base defence battles, one for each of the starting layouts whose facilities lie
 * farthest apart in the base grid. For each side, the base is laid out again from the starting
 * template until every facility is in the wanted columns. The test then checks that the battle's
 * tile graph starts at that side's bounds, that nothing falls outside the map and that both
 * factions have units. The first battle is won so the loop can start the second from the geoscape.
 */
using System.Linq;
using Base.Core;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.PhoenixBases;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels;
using Tests.Common;
using Xunit;

namespace Tests.Mission
{
    [Collection("EngineLoop")]
    public class BaseDefenseLayoutTests
    {
        [Fact]
        public void BothSidesAreDeployedInTheStartingBaseLayoutsFarthestApart()
        {
            using var session = new PlayerSession();
            session.Start();
            session.NewGame("click GameOptionToggle");

            // The battle's map spans the base's facility tiles. The two starting layouts farthest apart: every facility
            // in the grid's columns 3-4 (the map spans x -2..6), then in columns 0-1 (x -14..-6).
            foreach (bool right in new[] { true, false })
            {
                // The level, base and template are looked up again on each pass, because the first
                // pass goes through a battle and back.
                GeoLevelController level = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();
                GeoPhoenixBase phoenixBase = level.Map.AllSites.Single(s => s.name == "Site_PhoenixBase").GetComponent<GeoPhoenixBase>();
                GeoPhoenixBaseTemplate template = level.WorldSetup.StartingBaseTemplate;
                // A new game's layout is drawn again until it is that one.
                do
                {
                    // InitWithTemplate lays the base out afresh each call, and the loop repeats it
                    // until every facility satisfies the side's column test, for example x >= 3
                    // for the right.
                    phoenixBase.InitWithTemplate(template);
                }
                while (!phoenixBase.Layout.Facilities.All(f => right ? f.GridPosition.x >= 3 : f.GridPosition.x <= 1));

                string battle = session.Run("point Site_PhoenixBase", "create_mission base", "wait 5")
                    + session.RunUntil("Entering UI state UIStateCharacterSelected", "click ConfirmButton");
                // The expected minimum x of the tile bounds is -2 for the right layout and -14 for
                // the left, matching the spans in the comment above.
                Assert.Contains(right ? "TileGraph update in bounds [min:(-2.0, -6.0, -6.0)" : "TileGraph update in bounds [min:(-14.0, -6.0, -6.0), max:(-6.0", battle);
                Assert.DoesNotContain("outside of the map bounds", battle);
                TacticalLevelController tactical = GameUtl.CurrentLevel().GetComponent<TacticalLevelController>();
                // The player's side must field exactly two actors, the soldiers at the base.
                Assert.Equal(2, tactical.Factions.Single(f => f.ParticipantKind == TacMissionParticipant.Player).Actors.OfType<TacticalActor>().Count());
                Assert.NotEmpty(tactical.Factions.Single(f => f.ParticipantKind == TacMissionParticipant.Intruder).Actors.OfType<TacticalActor>());
                if (right)
                {
                    session.RunUntil("Geoscape UI State: UIStateGeoModal GeoPhoenixBaseDefenseOutcome", "win", "wait 30", "click ContinueButton");
                    session.Run("click ContinueButton", "wait 5");
                }
            }
        }
    }
}
