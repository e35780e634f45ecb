/*
 * Builds a minimal tactical level and checks its tile navigation, cover and line-of-sight queries
 * against known geometry. The constructor creates a game object holding an empty def repository,
 * puts a floor and a wall under Environment/Navigable, and configures a TiledNav and TacticalMap
 * on a level object that stays inactive until every def and setting is assigned. The first test
 * builds the nav tiles by running engine frames until the build callback fires, then checks which
 * tiles are valid and that a path goes round the wall. The other tests query cover, clear lines
 * and tile ranges on the same geometry, and Dispose removes all three roots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Levels;
using Base.Levels.Nav;
using Base.Levels.Nav.Tiled;
using Base.Levels.Nav.Unity;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.Nav;
using UnityEngine;
using Xunit;

namespace Tests.Tactical
{
    /// <summary>
    /// The tactical map's navigation builds its tiles by physics queries against the floor under
    /// /Environment/Navigable, and its paths go around the walls.
    /// </summary>
    [Collection("GameController")]
    public class TiledNavTests : IDisposable
    {
        private readonly GameObject _game;
        private readonly GameObject _environment;
        private readonly GameObject _level;
        private readonly TiledNav _nav;

        public TiledNavTests()
        {
            _game = new GameObject("Game") { tag = Game.Tag };
            _game.AddComponent<ExecuteOnMainThread>();
            _game.AddComponent<TimeComponent>();
            _game.AddComponent<DebugComponent>();
            DefRepository repo = _game.AddComponent<DefRepository>();
            repo.DefRepositoryDef = ScriptableObject.CreateInstance<DefRepositoryDef>();
            // An empty def list gives the repository nothing to load, so only the defs created
            // below take part.
            repo.DefRepositoryDef.AllDefs = new List<BaseDef>();

            // A 10 x 10 floor, and a wall across it at x = 0 that leaves a gap at z from 3 to 5.
            _environment = new GameObject("Environment");
            GameObject navigable = new GameObject("Navigable");
            navigable.transform.SetParent(_environment.transform);
            // The centre at y = -0.5 with a height of 1 puts the floor's top at y = 0, and it
            // spans x and z from -5 to 5.
            AddBox(navigable, "Floor", UnityLayers.Floor.Index, new Vector3(0f, -0.5f, 0f), new Vector3(10f, 1f, 10f));
            // Centre (0, 1.5, -1) and size (1, 3, 8) give x from -0.5 to 0.5, y from 0 to 3 and z
            // from -5 to 3, so the floor's strip from z = 3 to 5 stays open.
            AddBox(navigable, "Wall", UnityLayers.WallsHumanoid.Index, new Vector3(0f, 1.5f, -1f), new Vector3(1f, 3f, 8f));

            var builderDef = ScriptableObject.CreateInstance<TacTileGraphBuilderParallelDef>();
            // Tiles 1 unit wide on whole-number edges put tile centres on half units such as -3.5
            // and 0.5, which the positions in the tests use.
            builderDef.NodeSize = new Vector3(1f, TacticalMap.FloorHeight, 1f);
            builderDef.NavAreaNames = new[] { "Walkable" };
            var navDef = ScriptableObject.CreateInstance<TiledNavDef>();
            navDef.NodeGraphBuilderDefs.Add(builderDef);

            _level = new GameObject("Tactical");
            // The level stays inactive while its components are added, so Unity holds back their
            // Awake until the nav def and walkability are set at the activation below.
            _level.SetActive(false);
            _level.AddComponent<TimeComponent>().RootTime = false;
            _nav = _level.AddComponent<TiledNav>();
            _nav.BaseDef = navDef;
            TacticalMap map = _level.AddComponent<TacticalMap>();
            map.AgentWalkability = new List<NavWalkabilityData>
            {
                new NavWalkabilityData { NavAgentName = "Humanoid", WalkableNavAreaNames = new[] { "Walkable" }, WalkableLayers = UnityLayers.FloorWallsAll }
            };
            _level.SetActive(true);
        }

        /// <summary>
        /// The collider sits at the object's own origin, so position is the box's centre and size
        /// its full extent; the layer decides which physics queries see it.
        /// </summary>
        private static void AddBox(GameObject parent, string name, int layer, Vector3 center, Vector3 size)
        {
            GameObject box = new GameObject(name) { layer = layer };
            box.transform.SetParent(parent.transform);
            box.transform.position = center;
            box.AddComponent<BoxCollider>().size = size;
        }

        public void Dispose()
        {
            // DestroyImmediate removes the objects at once rather than at the end of a frame, so
            // the next test does not find this test's roots in the scene.
            UnityEngine.Object.DestroyImmediate(_level);
            UnityEngine.Object.DestroyImmediate(_environment);
            UnityEngine.Object.DestroyImmediate(_game);
        }

        [Fact]
        public void TilesCoverTheFloorButTheWallAndAPathGoesRoundIt()
        {
            // The navigable root's bounds cover the floor and wall, from y = -1 to 3.
            Bounds bounds = BaseMap.GetObjectBounds(_nav.NavMeshMap.NavigableRoot);
            // Bounds.Expand grows the size, so each side gains half of FloorHeight.
            bounds.Expand(new Vector3(0f, TacticalMap.FloorHeight, 0f));
            _nav.SetBounds(bounds);
            bool built = false;
            // The build finishes later; the callback sets built once it does.
            _nav.UpdateNavMesh(new NavMeshUpdateParams { Bounds = bounds, OnUpdateComplete = () => built = true });
            // The builder works in parallel, so each frame sleeps briefly before running, and the
            // test gives up after 200 frames.
            for (int frame = 0; frame < 200 && !built; frame++)
            {
                System.Threading.Thread.Sleep(1);
                EngineLoop.RunFrame(0.02f);
            }
            Assert.True(built);

            NavAreas walkable = _nav.GetNavAreas("Walkable");
            Assert.True(_nav.ValidPosition(new Vector3(-3.5f, 0f, -3.5f), walkable));
            Assert.True(_nav.ValidPosition(new Vector3(3.5f, 0f, 4.5f), walkable));
            // The wall stands on these tiles, so an agent's capsule does not fit on them.
            Assert.False(_nav.ValidPosition(new Vector3(0.5f, 0f, -1.5f), walkable));
            Assert.False(_nav.ValidPosition(new Vector3(-0.5f, 0f, -1.5f), walkable));

            // Both ends lie at z = -3.5, where the wall spans from z = -5 to 3, so a straight path
            // is blocked.
            var request = new NavMeshPathRequest(walkable, _nav.NavMeshMap)
            {
                Src = new Vector3(-3.5f, 0f, -3.5f),
                Dst = new Vector3(3.5f, 0f, -3.5f),
                MaxPathLength = 100f,
            };
            request.Calculate();
            Assert.Equal(PathStatus.Complete, request.Status);
            List<Vector3> corners = request.Path.Select(c => c.Position).ToList();
            // The final corner must match the destination within 1e-3.
            Assert.True((corners.Last() - new Vector3(3.5f, 0f, -3.5f)).magnitude < 1e-3f);
            // Round the wall through the gap: the path passes z above 3.
            Assert.Contains(corners, c => c.z > 3f && Mathf.Abs(c.x) < 1f);
        }

        [Fact]
        public void ACrateAtTheSceneRootGivesHighCover()
        {
            // A crate with no parent, on the tile east of (2.5, -3.5), stands higher than an actor.
            GameObject crate = new GameObject("Crate") { layer = UnityLayers.Objects.Index };
            // Centre y = 1 and height 2 put the crate from y = 0 to 2, covering the tile from x =
            // 3 to 4 and z = -4 to -3.
            crate.transform.position = new Vector3(3.5f, 1f, -3.5f);
            crate.AddComponent<BoxCollider>().size = new Vector3(1f, 2f, 1f);
            // The finally block removes the crate even when the assertion fails, since the crate
            // is not under any root that Dispose destroys.
            try
            {
                CoverInfo cover = _level.GetComponent<TacticalMap>().GetCoverInfoInDirection(new Vector3(2.5f, 0f, -3.5f), Vector3.right, 1.8f);
                Assert.Equal(CoverType.High, cover.CoverType);
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(crate);
            }
        }

        [Fact]
        public void ALineThroughTheWallIsNotClearAndOneThroughTheGapIs()
        {
            TacticalMap map = _level.GetComponent<TacticalMap>();
            // At z = -1 and y = 1 the line crosses the wall, which reaches z = 3 and y = 3; at z =
            // 4 it passes through the gap.
            Assert.False(map.CheckClearLine(new Vector3(-3.5f, 1f, -1f), new Vector3(3.5f, 1f, -1f), UnityLayers.FloorWallsAll));
            Assert.True(map.CheckClearLine(new Vector3(-3.5f, 1f, 4f), new Vector3(3.5f, 1f, 4f), UnityLayers.FloorWallsAll));
        }

        [Fact]
        public void ARangeOfOneFromATileTakesTheTilesOnEverySide()
        {
            // The cells' edges sit on whole numbers, so the range's west and south edges fall on tile centres.
            List<Vector3> tiles = TacticalMap.GetPositionsInRange(new Vector3(0.5f, 0f, 0.5f), 1f, 1f).ToList();
            // Four tiles come back; the assertions name only the west and south neighbours.
            Assert.Equal(4, tiles.Count);
            Assert.Contains(new Vector3(-0.5f, 0f, 0.5f), tiles);
            Assert.Contains(new Vector3(0.5f, 0f, -0.5f), tiles);
        }
    }
}
