/*
 * Keeps a grid of voxels over the tactical map in which mist, fire and goo live, groups connected
 * voxels of one type into entities, and works out where mist and fire would spread next. When the
 * level goes from Loading to Loaded, GenerateVoxelMatrix either builds the grid by raycasting for
 * floors and walls or re-attaches voxels restored from a save. Voxel changes are folded in by
 * UpdateVoxelMatrix, which runs only while IsDirty is set and rebuilds entities, sounds, the mist
 * and fire fronts and actor fire statuses in that order, since each later step reads the entities.
 * PropagateFront turns a front into real voxels; StartTurn does this for fire once per round, and
 * console commands do it on demand. Actor tile moves apply fire damage and goo status, and every
 * raycast goes through one shared physics cast whose settings each caller sets just before
 * casting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Common.Wwise;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.View;
using Base;
using Base.Core;
using Base.Entities.Statuses;
using Base.Levels;
using Base.Serialization.General;
using Base.Utils;
using Base.Utils.Dbg;
using Base.Utils.GameConsole;
using Base.Utils.Maths;
using UnityEngine;
using UnityEngine.SceneManagement;


#pragma warning disable CS1591

namespace PhoenixPoint.Tactical.Levels.Mist
{
    /// <summary>
    /// Unity component that owns the voxel grid for one tactical level and listens to level state
    /// changes and turn starts and ends. Its voxel array and the HadMist/HadGoo flags are the
    /// serialized members, and CreateVoxelMatrix loads them onto the scene's existing instance.
    /// </summary>
    [SerializeType(InheritCustomSerialization = false)]
    public class TacticalVoxelMatrix : MonoBehaviour, ILevelStateListener, ITurnBased
    {
        /// <summary>
        /// Signature of VoxelSpawnedEvent, raised by VoxelSpawned with the voxel that just took a
        /// type.
        /// </summary>
        public delegate void VoxelSpawnedHandler(TacticalVoxel voxel);

        #region Constants and Static Fields

        /// <summary>
        /// Shared debug context whose Draw flags are read and toggled by the debug_voxel_matrix
        /// console command.
        /// </summary>
        public static readonly MistDbgContext CtxVoxelMatrix = new MistDbgContext(DbgUtil.CtxGeneral, "VoxelMatrix");

        /// <summary>
        /// Unit steps in index space, with x right, y up and z forward; they are added to a voxel's
        /// Indices to reach its neighbor.
        /// </summary>
        public static readonly Vector3Int Forward = new Vector3Int(0, 0, 1);
        public static readonly Vector3Int Back = new Vector3Int(0, 0, -1);
        public static readonly Vector3Int Right = new Vector3Int(1, 0, 0);
        public static readonly Vector3Int ForwardRight = new Vector3Int(1, 0, 1);
        public static readonly Vector3Int BackRight = new Vector3Int(1, 0, -1);
        public static readonly Vector3Int Left = new Vector3Int(-1, 0, 0);
        public static readonly Vector3Int ForwardLeft = new Vector3Int(-1, 0, 1);
        public static readonly Vector3Int BackLeft = new Vector3Int(-1, 0, -1);
        /// <summary>
        /// Up and Down move one blob layer, not one floor, because the y index counts blob layers.
        /// </summary>
        public static readonly Vector3Int Up = new Vector3Int(0, 1, 0);
        public static readonly Vector3Int Down = new Vector3Int(0, -1, 0);
        public static readonly Vector3Int UpLeft = new Vector3Int(-1, 1, 0);
        public static readonly Vector3Int DownLeft = new Vector3Int(-1, -1, 0);
        public static readonly Vector3Int UpRight = new Vector3Int(1, 1, 0);
        public static readonly Vector3Int DownRight = new Vector3Int(1, -1, 0);

        #endregion

        #region Unity Editor Properties

        /// <summary>
        /// Design data holding the blob layer count per floor, the mist height and entity size
        /// limits, the fire damage values and the fire and goo statuses.
        /// </summary>
        public TacticalVoxelMatrixDataDef VoxelMatrixData;
        /// <summary>
        /// Set from the same GameObject in Awake; its current faction drives TurnNumber and the
        /// once-per-round fire spread in StartTurn.
        /// </summary>
        public TacticalLevelController TacticalLevel;

        #endregion

        #region Properties

        /// <summary>
        /// UpdateVoxelMatrix does nothing while this is false and clears it after a full rebuild,
        /// so voxel changes only take effect once it has been set.
        /// </summary>
        public bool IsDirty { get; set; }
        /// <summary>
        /// Height of one blob layer. Example: with VerticalBlobsPerFloor 4, each floor holds four
        /// layers of FloorHeight / 4.
        /// </summary>
        public float BlobHeight => TacticalMap.FloorHeight / VoxelMatrixData.VerticalBlobsPerFloor;
        /// <summary>
        /// Map bounds snapped by GenerateVoxelMatrix; GetIndices measures every position from its
        /// min corner.
        /// </summary>
        public Bounds Bounds { get; private set; }
        public int LevelListenerPriority => 0;
        /// <summary>
        /// Reads the current faction's turn number, so it follows whichever faction is acting.
        /// </summary>
        public int TurnNumber => TacticalLevel.CurrentFaction.TurnNumber;
        public TacticalMap Map => _map;

        #endregion

        #region Private/Internal Fields and Properties

        /// <summary>
        /// Bit flags for the six axis directions. Each single-bit value is also the index of its
        /// step in _directions and _oppositeDirections, and the largest, Down = 32, is why those
        /// arrays have 33 slots. Combined values select several directions at once in GetNeighbors.
        /// </summary>
        private enum VoxelNeighborsMask
        {
            Forward = 1,
            Back = 1 << 1,
            Right = 1 << 2,
            Left = 1 << 3,
            Up = 1 << 4,
            Down = 1 << 5,
            /// <summary>
            /// Horizontal diagonals combine two axis bits; their values 9, 5, 10 and 6 are unused
            /// by single bits, so they get their own slots in the direction tables.
            /// </summary>
            DiagonalFwdLeft = Forward | Left,
            DiagonalFwdRight = Forward | Right,
            DiagonalBackLeft = Back | Left,
            DiagonalBackRight = Back | Right,

            /// <summary>
            /// These three-bit combinations have no entries in the direction tables that Awake
            /// fills.
            /// </summary>
            DiagonalUpLeft = Up | Left | Forward,
            DiagonalUpRight = Up | Right | Forward,
            DiagonalDownLeft = Down | Left | Back,
            DiagonalDownRight = Down | Right | Back,

            /// <summary>
            /// Group masks are tested with a bitwise AND against each single-direction flag; All
            /// covers the six axis directions only, not the diagonals.
            /// </summary>
            Horizontal = Forward | Back | Right | Left,
            Vertical = Up | Down,
            Diagonal = DiagonalFwdLeft | DiagonalFwdRight | DiagonalBackLeft | DiagonalBackRight,

            All = Horizontal | Vertical
        }

        /// <summary>
        /// Set once a mist voxel is spawned and never cleared here; saved with the level.
        /// </summary>
        [SerializeMember]
        public bool HadMist { get; private set; }

        /// <summary>
        /// Goo counterpart of HadMist, set the same way by VoxelSpawned.
        /// </summary>
        [SerializeMember]
        public bool HadGoo { get; private set; }

        /// <summary>
        /// The TacticalMap on the same GameObject, set in Awake.
        /// </summary>
        private TacticalMap _map;
        /// <summary>
        /// Voxel counts along x, y (blob layers) and z, set by GenerateVoxelMatrix and used for
        /// every bounds check and for flat indexing.
        /// </summary>
        private Vector3Int _dimensions = Vector3Int.zero;
        /// <summary>
        /// One physics cast against the floor and wall layers, shared by every raycast in this
        /// class. Each caller sets Ray and MaxDistance right before Cast, so no call may rely on
        /// values left behind by another.
        /// </summary>
        private PhysicsCast _floorsWallsCast;
        /// <summary>
        /// Indexed by a VoxelNeighborsMask value, giving the index step for that direction.
        /// </summary>
        private Vector3Int[] _directions;
        /// <summary>
        /// Same indexing as _directions but holding the reverse step; AddNeighborsToMistFront uses
        /// it to look back toward the cell under the source voxel.
        /// </summary>
        private Vector3Int[] _oppositeDirections;
        /// <summary>
        /// The six axis masks in a fixed order, four horizontal first, then Up and Down. Loops that
        /// stop at Length - 2 depend on this order to visit only the horizontal ones.
        /// </summary>
        private VoxelNeighborsMask[] _neighborsMasks;

        /// <summary>
        /// Empty voxels mist would take next; rebuilt by UpdateGlobalMistFront and converted by
        /// PropagateFront.
        /// </summary>
        private HashSet<TacticalVoxel> _mistFront = new HashSet<TacticalVoxel>();
        /// <summary>
        /// Voxels fire would take next, each with the PropagationFireDamage set when it was added;
        /// rebuilt by UpdateGlobalFireFront.
        /// </summary>
        private HashSet<TacticalVoxel> _fireFront = new HashSet<TacticalVoxel>();
        /// <summary>
        /// Mist voxels stacked above fire or the fire front; PropagateFront empties them after fire
        /// spreads.
        /// </summary>
        private HashSet<TacticalVoxel> _emptyFront = new HashSet<TacticalVoxel>();
        /// <summary>
        /// Connected same-type groups found by UpdateEntities. The list is cleared and refilled on
        /// every matrix update, so entities held across an update no longer match the grid.
        /// </summary>
        private List<TacticalVoxelEntity> _entities = new List<TacticalVoxelEntity>();
        /// <summary>
        /// Generation stamp for graph searches. Each search increments it and marks voxels with the
        /// new value, so visited means VisitedRefCount equals the current stamp and no reset pass
        /// over the grid is needed.
        /// </summary>
        private int _visitedRefCount;

        /// <summary>
        /// First non-null slot of _voxels in storage order; GetFloorIndex measures heights from it,
        /// and it stays null when no voxel was created.
        /// </summary>
        private TacticalVoxel _firstVoxel;

        /// <summary>
        /// Flat grid in the layout of GetIndex, where a null slot means no voxel exists at that
        /// cell. Because it is serialized, GenerateVoxelMatrix can restore it instead of
        /// rebuilding.
        /// </summary>
        [SerializeMember]
        private TacticalVoxel[] _voxels;

        /// <summary>
        /// Reused buffer that IsTouchingVoxel fills in OnActorMovedInNewTile; cleared before each
        /// use.
        /// </summary>
        private List<TacticalVoxel> _touchedFireVoxels = new List<TacticalVoxel>();
        /// <summary>
        /// Voxels whose sound the last UpdateSounds started, at most one per entity; they are
        /// stopped at the next update or when play ends.
        /// </summary>
        private List<TacticalVoxel> _soundedVoxels = new List<TacticalVoxel>();

        #endregion

        #region Events

        /// <summary>
        /// Raised by VoxelSpawned for every spawned voxel, after the HadMist/HadGoo flags are
        /// updated.
        /// </summary>
        public event VoxelSpawnedHandler VoxelSpawnedEvent;

        #endregion

        #region MonoBehaviour Implementation

        /// <summary>
        /// Caches components and fills the direction tables. Every neighbor lookup reads those
        /// tables, so grid generation must come after Awake.
        /// </summary>
        private void Awake()
        {
            _map = GetComponent<TacticalMap>();
            TacticalLevel = GetComponent<TacticalLevelController>();

            _floorsWallsCast = new PhysicsCast
            {
                LayerMask = (int)UnityLayers.FloorWallsAll,
                SingleResult = false
            };

            // Only slots whose index is a single-direction or horizontal-diagonal mask value are
            // filled; every other slot stays the zero vector.
            _directions = new Vector3Int[33];
            _directions[(int)VoxelNeighborsMask.Forward] = Forward;
            _directions[(int)VoxelNeighborsMask.Back] = Back;
            _directions[(int)VoxelNeighborsMask.Right] = Right;
            _directions[(int)VoxelNeighborsMask.Left] = Left;
            _directions[(int)VoxelNeighborsMask.Up] = Up;
            _directions[(int)VoxelNeighborsMask.Down] = Down;
            _directions[(int)VoxelNeighborsMask.DiagonalFwdLeft] = ForwardLeft;
            _directions[(int)VoxelNeighborsMask.DiagonalFwdRight] = ForwardRight;
            _directions[(int)VoxelNeighborsMask.DiagonalBackLeft] = BackLeft;
            _directions[(int)VoxelNeighborsMask.DiagonalBackRight] = BackRight;

            _oppositeDirections = new Vector3Int[33];
            _oppositeDirections[(int)VoxelNeighborsMask.Forward] = Back;
            _oppositeDirections[(int)VoxelNeighborsMask.Back] = Forward;
            _oppositeDirections[(int)VoxelNeighborsMask.Right] = Left;
            _oppositeDirections[(int)VoxelNeighborsMask.Left] = Right;
            _oppositeDirections[(int)VoxelNeighborsMask.Up] = Down;
            _oppositeDirections[(int)VoxelNeighborsMask.Down] = Up;
            _oppositeDirections[(int)VoxelNeighborsMask.DiagonalFwdLeft] = BackRight;
            _oppositeDirections[(int)VoxelNeighborsMask.DiagonalFwdRight] = BackLeft;
            _oppositeDirections[(int)VoxelNeighborsMask.DiagonalBackLeft] = ForwardRight;
            _oppositeDirections[(int)VoxelNeighborsMask.DiagonalBackRight] = ForwardLeft;

            _neighborsMasks = new[]
            {
                VoxelNeighborsMask.Forward,
                VoxelNeighborsMask.Back,
                VoxelNeighborsMask.Right,
                VoxelNeighborsMask.Left,
                VoxelNeighborsMask.Up,
                VoxelNeighborsMask.Down
            };
        }

        /// <summary>
        /// Subscribes to actor tile moves, for fire damage and goo status, and to graphics changes,
        /// for particle quality.
        /// </summary>
        private void OnEnable()
        {
            TacticalLevel.ActorMovedInNewTileEvent += OnActorMovedInNewTile;
            GameUtl.GameComponent<OptionsManager>().OnGraphicsSettingsChangedEvent += ReloadVoxelVisuals;
        }

        private void OnDisable()
        {
            TacticalLevel.ActorMovedInNewTileEvent -= OnActorMovedInNewTile;

            // The options manager is checked for null before unsubscribing; OnEnable subscribes
            // without that check.
            var optionsManager = GameUtl.GameComponent<OptionsManager>();

            if (optionsManager != null)
            {
                optionsManager.OnGraphicsSettingsChangedEvent -= ReloadVoxelVisuals;
            }
        }

        /// <summary>
        /// Editor check that logs an error when the design data reference is missing.
        /// </summary>
        private void OnValidate()
        {
            if (VoxelMatrixData == null)
            {
                Debug.LogError($"Mist data is missing at {this.name}!", this);
            }
        }

        #endregion

        #region Interface Implementations

        /// <summary>
        /// Builds or restores the grid on the Loading to Loaded transition, and fades out every
        /// sounded voxel on any transition out of Playing.
        /// </summary>
        public void OnLevelStateChanged(Level level, Level.State prevState, Level.State newState)
        {
            if (newState == Level.State.Loaded && prevState == Level.State.Loading)
            {
                GenerateVoxelMatrix(_map.Bounds);
            }
            else if (prevState == Level.State.Playing)
            {
                foreach (var voxel in _soundedVoxels)
                {
                    voxel.GetPlayingSound().TriggerEvent(voxel.GameObject, TacticalVoxelSoundEvent.Stop_FadeOut);
                }
            }
        }

        #endregion

        #region Turn System

        /// <summary>
        /// True from a restore in GenerateVoxelMatrix until the end of the next StartTurn. During
        /// that window voxel manager turn starts, the fire spread and actor move handling are
        /// skipped.
        /// </summary>
        private bool _duringDeserialization;

        /// <summary>
        /// Runs each voxel manager's turn start, folds the resulting changes into the matrix, then
        /// spreads fire. The spread only happens on the first faction's turn, so fire advances once
        /// per round, and the first turn after a restore skips both the managers and the spread.
        /// </summary>
        public void StartTurn()
        {
            if (!_duringDeserialization)
            {
                foreach (var entity in _entities)
                {
                    foreach (var voxel in entity.Voxels)
                    {
                        voxel.VoxelManager?.StartTurn();
                    }
                }
            }

            // Runs even right after a restore so entities and fronts are rebuilt before anything
            // reads them, though it still returns early unless IsDirty is set.
            UpdateVoxelMatrix();

            if (!_duringDeserialization && TacticalLevel.CurrentFaction == TacticalLevel.FirstFaction)
            {
                // Passing -1 converts the whole fire front rather than a random subset.
                PropagateFront(_fireFront, TacticalVoxelType.Fire, -1);
            }

            _duringDeserialization = false;
        }

        /// <summary>
        /// Ends the turn on every voxel manager in every entity; unlike StartTurn, this is not
        /// skipped after a restore.
        /// </summary>
        public void EndTurn()
        {
            foreach (var entity in _entities)
            {
                foreach (var voxel in entity.Voxels)
                {
                    voxel.VoxelManager?.EndTurn();
                }
            }
        }

        #endregion

        #region Blob Spawning/Despawning

        /// <summary>
        /// Records that mist or goo appeared in this level and forwards the voxel to listeners.
        /// Once both flags are true the type switch is skipped, so an unlisted type only throws
        /// while one of the flags is still false.
        /// </summary>
        public void VoxelSpawned(TacticalVoxel voxel)
        {
            if (!HadGoo || !HadMist)
            {
                switch (voxel.GetVoxelType())
                {
                    case TacticalVoxelType.Empty:
                    case TacticalVoxelType.Fire:
                    case TacticalVoxelType.All:
                        break;
                    case TacticalVoxelType.Mist:
                        HadMist = true;
                        break;
                    case TacticalVoxelType.Goo:
                        HadGoo = true;
                        break;
                    default:
                        throw new ArgumentException("Invalid Voxel Type Spawned!");
                }
            }

            VoxelSpawnedEvent?.Invoke(voxel);
        }

        #endregion

        #region Voxel Matrix Generation

        /// <summary>
        /// Either creates voxels by raycasting through the snapped map bounds or re-attaches
        /// deserialized ones, then picks _firstVoxel.
        /// </summary>
        private void GenerateVoxelMatrix(Bounds bounds)
        {
            // Rounds the x and z ends to the nearest whole unit and pushes the y ends outward to
            // whole floors. Example: min.x 3.7 becomes CeilToInt(3.2) = 4 and max.x 12.2 becomes
            // FloorToInt(12.7) = 12, giving 8 columns.
            Bounds = new Bounds
            {
                min = new Vector3(
                    Mathf.CeilToInt(bounds.min.x - 0.5f),
                    Mathf.FloorToInt(bounds.min.y / TacticalMap.FloorHeight) * TacticalMap.FloorHeight,
                    Mathf.CeilToInt(bounds.min.z - 0.5f)),
                max = new Vector3(
                    Mathf.FloorToInt(bounds.max.x + 0.5f),
                    Mathf.CeilToInt(bounds.max.y / TacticalMap.FloorHeight) * TacticalMap.FloorHeight,
                    Mathf.FloorToInt(bounds.max.z + 0.5f))
            };

            // Example: a snapped height of two floors with VerticalBlobsPerFloor 4 gives 8 layers.
            _dimensions.x = Mathf.FloorToInt(Bounds.size.x);
            _dimensions.z = Mathf.FloorToInt(Bounds.size.z);
            _dimensions.y = Mathf.FloorToInt(Bounds.size.y / TacticalMap.FloorHeight *
                                             VoxelMatrixData.VerticalBlobsPerFloor);

            var scale = new Vector3(1, BlobHeight, 1);

            // A null array means a fresh level. A non-null one was filled by deserialization and
            // only needs its runtime links rebuilt.
            if (_voxels == null)
            {
                _voxels = new TacticalVoxel[_dimensions.x * _dimensions.y * _dimensions.z];

                // The indexer below assumes these grid points come back with x varying fastest,
                // one row per z, at the bottom of the snapped bounds.
                var points = TacticalMap.PointsOnXZGrid(Rect.MinMaxRect(Bounds.min.x, Bounds.min.z, Bounds.max.x, Bounds.max.z), Bounds.min.y)
                    .ToList();

                Func<int, int, int> indexer = (x, z) => x + _dimensions.x * z;

                // Rays may travel the whole map height rounded up to floors, so a voxel high above
                // a floor still finds that floor.
                _floorsWallsCast.MaxDistance = Mathf.CeilToInt(_map.Bounds.size.y / TacticalMap.FloorHeight) * TacticalMap.FloorHeight;

                for (var y = 0; y < _dimensions.y; y++)
                {
                    for (var z = 0; z < _dimensions.z; z++)
                    {
                        for (var x = 0; x < _dimensions.x; x++)
                        {
                            var pos = points[indexer(x, z)];
                            pos = new Vector3(pos.x, pos.y + y * scale.y, pos.z);

                            // Tests against the unsnapped map bounds, so cells that snapping added
                            // get no voxel and stay null.
                            if (!bounds.Contains(pos))
                            {
                                continue;
                            }

                            // Casting from one blob above the cell straight down, a voxel is
                            // created only when a floor or wall collider lies below it within the
                            // map height; cells with nothing below stay null.
                            _floorsWallsCast.Ray = new Ray(pos + Vector3.up * scale.y, Vector3.down);

                            if (_floorsWallsCast.Cast())
                            {
                                var voxel = new TacticalVoxel(this, new Vector3Int(x, y, z), pos, scale);
                                _voxels[GetIndex(x, y, z)] = voxel;
                            }
                        }
                    }
                }
            }
            else
            {
                // Marks the restore so the next StartTurn and any actor moves skip their gameplay
                // effects.
                _duringDeserialization = true;

                foreach (var voxel in _voxels)
                {
                    if (voxel == null) continue;

                    voxel.Matrix = this;
                    // Indices are recomputed from Position against the freshly snapped Bounds.
                    voxel.Indices = GetIndices(voxel.Position);
                    voxel.Scale = scale;

                    var voxelType = voxel.GetVoxelType();

                    // Each restored voxel goes through Empty and back to its own type so its
                    // type-specific state is set up again. Fire damage and goo spawn turn are read
                    // before the round trip and written back after it, so the saved values
                    // survive; other types carry nothing across.
                    if (voxelType == TacticalVoxelType.Fire)
                    {
                        var damage = ((FireVoxelManager)voxel.VoxelManager).CurrentDamage;

                        voxel.SetVoxelType(TacticalVoxelType.Empty);
                        voxel.SetVoxelType(voxelType);

                        ((FireVoxelManager)voxel.VoxelManager).CurrentDamage = damage;
                    }
                    else if (voxelType == TacticalVoxelType.Goo)
                    {
                        var turnNumber = ((GooVoxelManager)voxel.VoxelManager).TurnNumberSpawned;

                        voxel.SetVoxelType(TacticalVoxelType.Empty);
                        voxel.SetVoxelType(voxelType);

                        ((GooVoxelManager)voxel.VoxelManager).TurnNumberSpawned = turnNumber;
                    }
                    else
                    {
                        voxel.SetVoxelType(TacticalVoxelType.Empty);
                        voxel.SetVoxelType(voxelType);
                    }
                }
            }

            // Storage order puts y fastest, then x, then z, so this finds the lowest voxel of the
            // first column that has any, not necessarily the lowest voxel in the level.
            for (var i = 0; i < _voxels.Length; i++)
            {
                if (_voxels[i] != null)
                {
                    _firstVoxel = _voxels[i];
                    break;
                }
            }

            // With no voxels GetFloorIndex has no baseline; the warning lists the usual setup
            // causes.
            if (_firstVoxel == null)
            {
                Diag.LogWarning(
                    "Cannot find valid positions for tactical voxels. This can be caused by incorrectly calculating of map bounds, no floors or walls in the map (or in wrong layers) or missing physics colliders on floors and walls");
            }
        }

        /// <summary>
        /// Flood-fills from the voxel at pos through open neighbors, limited to the cells GetVoxels
        /// returns, and sets each reached voxel to type when type wins or ties in
        /// CompareVoxelTypes. Returns how many reached voxels kept their type; candidates cut off
        /// by walls are never reached. Example: radius 1 and height 1 offer up to 9 cells around
        /// the start.
        /// </summary>
        private int SpawnBlob_Internal(
            TacticalVoxelType type,
            Vector3 pos,
            int horizontalRadius,
            int height,
            bool circular,
            bool updateMatrix = true)
        {
            var voxel = GetVoxel(pos);

            var queue = new Queue<TacticalVoxel>();
            queue.Enqueue(voxel);

            // The start voxel is removed from the candidates because it is already queued, and
            // each candidate is removed when it is enqueued, so none is processed twice.
            var positions = new HashSet<TacticalVoxel>(GetVoxels(pos, horizontalRadius, height, circular));
            positions.Remove(voxel);

            var voxelsIgnored = 0;

            while (queue.Count > 0)
            {
                var v = queue.Dequeue();

                // Ties count as a win, so spawning over the same type sets it again; only a
                // higher-ranked type blocks, so goo stops a fire spawn.
                if (CompareVoxelTypes(type, v.GetVoxelType()) >= 0)
                {
                    v.SetVoxelType(type);
                }
                else
                {
                    voxelsIgnored++;
                }

                // An All-type neighbor search with wall checks, so the fill crosses any voxel type
                // but not floors or walls.
                foreach (var n in GetNeighbors(v, TacticalVoxelType.All))
                {
                    if (!positions.Contains(n)) continue;

                    queue.Enqueue(n);
                    positions.Remove(n);
                }
            }

            // With false, the caller must run UpdateVoxelMatrix itself before entities and fronts
            // reflect the spawn.
            if (updateMatrix)
            {
                UpdateVoxelMatrix();
            }

            return voxelsIgnored;
        }

        /// <summary>
        /// Predicts which voxels mist would cover after a number of spread passes from originPos
        /// without changing any voxel. It repeats the mist front rules on a scratch entity and
        /// stops early at the entity size limit.
        /// </summary>
        public List<TacticalVoxel> GetMistVoxelsForPropagationIterations(Vector3 originPos, int iterationsCount)
        {
            var tempEntity = new TacticalVoxelEntity();

            HashSet<TacticalVoxel> lastAdded = null;
            HashSet<TacticalVoxel> mistFront = null;
            var addedNeighbors = new HashSet<TacticalVoxel>();

            var origin = GetVoxel(originPos);
            // A mist origin that already belongs to an entity starts from that whole entity; any
            // other origin starts alone.
            var isValidMistVoxelOrigin = origin.GetVoxelType() == TacticalVoxelType.Mist;
            var originAlreadyInEntity =
                isValidMistVoxelOrigin ? _entities.FirstOrDefault(e => e.Voxels.Contains(origin)) : null;
            var originIsAlreadyInEntity = originAlreadyInEntity != null;

            if (originIsAlreadyInEntity)
            {
                tempEntity.Voxels = new List<TacticalVoxel>(originAlreadyInEntity.Voxels);
                lastAdded = new HashSet<TacticalVoxel>(originAlreadyInEntity.Voxels);
                mistFront = new HashSet<TacticalVoxel>(originAlreadyInEntity.Voxels);
            }
            else
            {
                tempEntity.Voxels = new List<TacticalVoxel> { origin };
                // The scratch entity needs IsTouchingGround before the first pass, because
                // AddNeighborsToMistFront reads it.
                PopulateEntityMetaData(ref tempEntity);

                lastAdded = new HashSet<TacticalVoxel> { origin };
                mistFront = new HashSet<TacticalVoxel> { origin };
            }

            // The bound is inclusive, so this runs iterationsCount + 1 passes. The size check runs
            // before each pass, so a pass that starts under the limit adds everything it finds.
            for (var i = 0; i <= iterationsCount; i++)
            {
                if (tempEntity.Voxels.Count >= VoxelMatrixData.MaxMistEntitySizeInBlobs)
                {
                    break;
                }

                addedNeighbors.Clear();

                foreach (var voxel in lastAdded)
                {
                    // mistFront keeps every voxel reached so far, so none is added twice. addedNeighbors
                    // is cleared each pass, so it holds only this pass's additions.
                    AddNeighborsToMistFront(mistFront, tempEntity, voxel, addedNeighbors);
                }

                tempEntity.Voxels.AddRange(addedNeighbors);
                // Metadata is refreshed so the next pass sees the grown entity's ground contact.
                PopulateEntityMetaData(ref tempEntity);

                // Only voxels from this pass seed the next one, so each pass grows one ring
                // outward.
                lastAdded.Clear();
                lastAdded.AddRange(addedNeighbors);

                mistFront.AddRange(addedNeighbors);
            }

            // Example: iterationsCount 3 keeps voxels within 2 units of the origin, measured in
            // 3D. An origin found in an existing entity skips this trim and returns the entity
            // plus everything reached.
            if (!originIsAlreadyInEntity)
            {
                // Remove any voxels, that are further away from the origin than the propagation iterations number.
                // Since some entities can be in the shape of an olive, they can be further away from the origin.

                tempEntity.Voxels = tempEntity.Voxels.Where(v =>
                        Vector3.Distance(v.Position, origin.Position) <= (iterationsCount - 1))
                    .ToList();
            }

            return tempEntity.Voxels;
        }

        /// <summary>
        /// Empties the voxel at pos, then runs the matrix update.
        /// </summary>
        public void DespawnBlob(Vector3 pos)
        {
            var indices = GetIndices(pos);
            var voxel = GetVoxel(indices);
            voxel.SetVoxelType(TacticalVoxelType.Empty);

            UpdateVoxelMatrix();
        }

        /// <summary>
        /// Converts front voxels to type and folds the result in. With voxelsCount -1 every front
        /// voxel is taken in set order; with a count, the front is shuffled and then stably sorted
        /// by descending y, so higher voxels go first and equal heights come in random order.
        /// </summary>
        private void PropagateFront(HashSet<TacticalVoxel> front, TacticalVoxelType type, int voxelsCount = -1)
        {
            IEnumerable<TacticalVoxel> frontEnumerable = null;

            if (voxelsCount == -1)
            {
                voxelsCount = front.Count;
                frontEnumerable = front;
            }
            else
            {
                // Shuffle, prioritize the top voxels
                frontEnumerable = front.ToList()
                    .Shuffle()
                    .OrderByDescending(c => c.Indices.y);
            }

            var voxelsConverted = 0;

            foreach (var voxel in frontEnumerable)
            {
                // Only strictly stronger types convert, so a voxel already of this type, or of a
                // stronger one, is skipped but still counted.
                if (CompareVoxelTypes(type, voxel.GetVoxelType()) > 0)
                {
                    // The damage is read before SetVoxelType and, for fire, becomes the new
                    // manager's starting damage.
                    var damage = voxel.PropagationFireDamage;
                    voxel.SetVoxelType(type);

                    if (type == TacticalVoxelType.Fire)
                    {
                        ((FireVoxelManager)voxel.VoxelManager).CurrentDamage = damage;
                    }
                }

                // Counts voxels examined, not converted. Example: a count of 3 over a front whose
                // second voxel is goo converts at most 2.
                voxelsConverted++;

                if (voxelsConverted == voxelsCount)
                {
                    break;
                }
            }

            // _emptyFront was computed at the last update, so it holds the mist above the fire and
            // fire front as they stood before this spread.
            if (type == TacticalVoxelType.Fire)
            {
                // Convert any voxels above the fire
                foreach (var voxel in _emptyFront)
                {
                    voxel.SetVoxelType(TacticalVoxelType.Empty);
                }
            }

            UpdateVoxelMatrix();
        }

        #endregion

        #region Update System

        /// <summary>
        /// Rebuilds derived state after voxel changes. Entities come first because sounds, both
        /// fronts and the empty front are all derived from _entities; actor fire statuses come
        /// last.
        /// </summary>
        public void UpdateVoxelMatrix()
        {
            if (!IsDirty) return;

            UpdateEntities();
            UpdateSounds();
            UpdateGlobalMistFront();
            UpdateGlobalFireFront();
            UpdateActorFireStatuses();

            IsDirty = false;
        }

        /// <summary>
        /// Labels connected groups. Each unvisited non-empty voxel seeds a breadth-first fill over
        /// horizontal and vertical neighbors of the seed's type with wall checks, so a different
        /// type or a wall splits groups. Each member is flagged as a border voxel or not from its
        /// horizontal neighbors and as touching ground or not by its own raycast.
        /// </summary>
        private void UpdateEntities()
        {
            _visitedRefCount++;
            _entities.Clear();

            var positions = new Queue<TacticalVoxel>();

            // Find and add entities
            foreach (var voxel in _voxels)
            {
                if (voxel == null) continue;
                if (voxel.VisitedRefCount == _visitedRefCount) continue;

                voxel.VisitedRefCount = _visitedRefCount;
                // Empty voxels are stamped too, so the outer loop passes over each of them once.
                if (voxel.IsEmpty()) continue;

                var entity = new TacticalVoxelEntity { Voxels = new List<TacticalVoxel>() };
                _entities.Add(entity);

                positions.Enqueue(voxel);

                while (positions.Count > 0)
                {
                    var v = positions.Dequeue();
                    entity.Voxels.Add(v);

                    // Neighbors are filtered by the seed's type, so every voxel in an entity
                    // shares it and Voxels[0] can stand for the whole entity elsewhere. Both are
                    // lazy sequences, so Count and Concat each run the casts again.
                    var horNeighbors = GetNeighbors(v, voxel.GetVoxelType(), VoxelNeighborsMask.Horizontal);
                    var vertNeighbors = GetNeighbors(v, voxel.GetVoxelType(), VoxelNeighborsMask.Vertical);
                    // Example: a voxel whose only same-type horizontal neighbors lie forward and
                    // right has 2, so it is flagged as a border voxel.
                    v.SetIsBorder(horNeighbors.Count() != 4);

                    foreach (var n in horNeighbors.Concat(vertNeighbors))
                    {
                        if (n.VisitedRefCount == _visitedRefCount) continue;

                        positions.Enqueue(n);
                        // Stamped when enqueued rather than when dequeued, so a voxel reached from
                        // two sides enters the queue only once.
                        n.VisitedRefCount = _visitedRefCount;
                    }
                }

                var voxelsTouchingGround = new List<TacticalVoxel>();
                var voxelsNotTouchingGround = new List<TacticalVoxel>();

                // Passing real lists makes it raycast every voxel and sort them by ground contact,
                // instead of stopping at the first grounded one.
                PopulateEntityMetaData(ref entity, ref voxelsTouchingGround, ref voxelsNotTouchingGround);

                foreach (var v in voxelsTouchingGround)
                {
                    v.SetTouchingGround(true);
                }

                foreach (var v in voxelsNotTouchingGround)
                {
                    v.SetTouchingGround(false);
                }
            }
        }

        /// <summary>
        /// Stops the previous set of sounds, then starts one sound per entity on the member voxel
        /// nearest the entity's average position.
        /// </summary>
        private void UpdateSounds()
        {
            foreach (var voxel in _soundedVoxels)
            {
                var sound = voxel.GetPlayingSound();

                if (sound == null)
                {
                    if (voxel.GameObject == null)
                    {
                        Debug.LogError(
                            $"Voxel at position {voxel.Position} doesn't have a playing sound, because its GameObject is null");
                    }
                    else
                    {
                        Debug.LogError($"Voxel at position doesn't have a playing sound. Why was it added to the _soundedVoxels list?");
                    }

                    continue;
                }

                // A missing sound is logged and the voxel is skipped.
                var wasFire = (voxel.GetPrevVoxelType() == TacticalVoxelType.Fire);
                var nowEmpty = voxel.GetVoxelType() == TacticalVoxelType.Empty;

                // A fire voxel that became empty gets the special stop; every other voxel fades
                // out.
                if (wasFire && nowEmpty)
                {
                    sound.TriggerEvent(voxel.GameObject, TacticalVoxelSoundEvent.Stop_Special);
                }
                else
                {
                    sound.TriggerEvent(voxel.GameObject, TacticalVoxelSoundEvent.Stop_FadeOut);
                }
            }

            _soundedVoxels.Clear();

            var positions = new Queue<TacticalVoxel>();

            foreach (var entity in _entities)
            {
                var entityCenter = Vector3.zero;

                foreach (var voxel in entity.Voxels)
                {
                    entityCenter += voxel.Position;
                }

                // The average can fall in a hole or outside the grid, for example for a
                // ring-shaped entity, so GetVoxel may return null or a voxel that is not a member.
                entityCenter /= entity.Voxels.Count;
                var closestVoxel = GetVoxel(entityCenter);

                if (closestVoxel == null)
                {
                    closestVoxel = entity.Voxels[0];
                }

                positions.Clear();
                positions.Enqueue(closestVoxel);

                // Each entity's search takes a new stamp from the counter shared with
                // UpdateEntities, so older marks never count as visited.
                _visitedRefCount++;
                closestVoxel.VisitedRefCount = _visitedRefCount;

                TacticalVoxel closestVoxelToEntity = null;

                while (positions.Count > 0)
                {
                    var v = positions.Dequeue();

                    if (entity.Voxels.Contains(v))
                    {
                        closestVoxelToEntity = v;
                        break;
                    }

                    // Searches through every voxel type without wall checks, so the member nearest
                    // in grid steps is found even across walls.
                    foreach (var n in GetNeighbors(v, TacticalVoxelType.All, VoxelNeighborsMask.All, false))
                    {
                        if (n.VisitedRefCount == _visitedRefCount) continue;

                        positions.Enqueue(n);
                        n.VisitedRefCount = _visitedRefCount;
                    }
                }

                if (closestVoxelToEntity == null)
                {
                    Debug.LogError($"Closest voxel wasn't found");
                    continue;
                }

                // Only a voxel with a sound is started and recorded; otherwise the entity stays
                // silent.
                if (closestVoxelToEntity.GetSound() != null)
                {
                    closestVoxelToEntity.GetSound().TriggerEvent(closestVoxelToEntity.GameObject, TacticalVoxelSoundEvent.Start);
                    _soundedVoxels.Add(closestVoxelToEntity);
                }
            }
        }

        /// <summary>
        /// Collects the cells mist would take next from every mist entity below the size limit.
        /// </summary>
        private void UpdateGlobalMistFront()
        {
            _mistFront.Clear();

            foreach (var entity in _entities)
            {
                // Voxels[0] speaks for the whole entity, since UpdateEntities groups only one
                // type.
                if (entity.Voxels[0].GetVoxelType() != TacticalVoxelType.Mist) continue;

                // Anti entity, don't spawn anything
                if (entity.Voxels.Count >= VoxelMatrixData.MaxMistEntitySizeInBlobs) continue;

                foreach (var voxel in entity.Voxels)
                {
                    AddNeighborsToMistFront(_mistFront, entity, voxel);
                }
            }
        }

        /// <summary>
        /// Rebuilds the fire front and, through AddNeighborsToFireFront, the empty front above
        /// fire.
        /// </summary>
        private void UpdateGlobalFireFront()
        {
            _fireFront.Clear();
            _emptyFront.Clear();

            foreach (var entity in _entities)
            {
                if (entity.Voxels[0].GetVoxelType() != TacticalVoxelType.Fire) continue;

                foreach (var voxel in entity.Voxels)
                {
                    AddNeighborsToFireFront(_fireFront, voxel);
                }
            }
        }

        /// <summary>
        /// Applies the fire status to each actor touching fire; actors that are not touching fire
        /// are left unchanged here.
        /// </summary>
        private void UpdateActorFireStatuses()
        {
            foreach (var actor in TacticalLevel.Map.GetActors<TacticalActor>())
            {
                if (!actor.TacticalPerceptionBase.IsTouchingVoxel(TacticalVoxelType.Fire)) continue;

                actor.Status.ApplyStatus(VoxelMatrixData.FireStatusDef, null);
            }
        }

        /// <summary>
        /// Applies a changed particle quality to every voxel in an entity; empty voxels belong to
        /// no entity and are skipped.
        /// </summary>
        private void ReloadVoxelVisuals(OptionsManager.GraphicsQualityPreset oldSettings,
            OptionsManager.GraphicsQualityPreset newSettings)
        {
            if (oldSettings.ParticleQuality == newSettings.ParticleQuality) return;

            var quality = newSettings.ParticleQuality;

            foreach (var entity in _entities)
            {
                foreach (var voxel in entity.Voxels)
                {
                    voxel.SetVisualQuality(quality);
                }
            }
        }

        #endregion

        #region Auxiliaries

        /// <summary>
        /// Adds to mistFront the empty cells a mist voxel may spread into: down, up while its
        /// column is inside a mist height band, and the four horizontal sides under rules about
        /// what lies beneath. When addedNeighbors is given, it collects only what this call added.
        /// </summary>
        private void AddNeighborsToMistFront(
            HashSet<TacticalVoxel> mistFront,
            TacticalVoxelEntity entity,
            TacticalVoxel voxel,
            HashSet<TacticalVoxel> addedNeighbors = null)
        {
            // Mist under
            var under = GetVoxelInDirection(voxel, Down);
            // Mist outranks only Empty in CompareVoxelTypes, so every greater-than-zero test here
            // means the cell is empty.
            if (under != null &&
                CompareVoxelTypes(TacticalVoxelType.Mist, under.GetVoxelType()) > 0 &&
                !mistFront.Contains(under))
            {
                mistFront.Add(under);
                addedNeighbors?.Add(under);
            }

            // Mist above
            if (GetVoxelHeight(voxel) % VoxelMatrixData.MaxMistHeightInBlobs != 0)
            {
                var above = GetVoxelInDirection(voxel, Up);
                if (above != null &&
                    CompareVoxelTypes(TacticalVoxelType.Mist, above.GetVoxelType()) > 0 &&
                    !mistFront.Contains(above))
                {
                    mistFront.Add(above);
                    addedNeighbors?.Add(above);
                }
            }

            // Length - 2 leaves out Up and Down, which are last in _neighborsMasks.
            for (var i = 0; i < _neighborsMasks.Length - 2; i++)
            {
                var mask = (int)_neighborsMasks[i];
                var dir = _directions[mask];
                var neighbor = GetVoxelInDirection(voxel, dir);

                // Fire anywhere below the neighbor, down to the first floor, keeps mist from
                // moving there.
                if (neighbor == null
                    || CompareVoxelTypes(TacticalVoxelType.Mist, neighbor.GetVoxelType()) <= 0
                    || mistFront.Contains(neighbor)
                    || AnyVoxelOfTypeInDirection(TacticalVoxelType.Fire, neighbor, Down))
                {
                    continue;
                }

                var neighborUnder = GetVoxelInDirection(neighbor, Down);

                // No reachable cell below, because of a floor, a missing slot or the bottom of the
                // grid, means the neighbor rests on something, so mist may spread into it.
                if (neighborUnder == null)
                {
                    mistFront.Add(neighbor);
                    addedNeighbors?.Add(neighbor);
                    continue;
                }

                if (neighborUnder.GetVoxelType() == TacticalVoxelType.Mist)
                {
                    // If the neighbor's bottom neighbor is also mist and their
                    // height indices modules are equal then spread to the neighbor
                    var mistFloorHeight = VoxelMatrixData.MaxMistHeightInBlobs * BlobHeight;
                    // Example: with bands 3 layers tall, mist at layer 2 under a neighbor at layer
                    // 3 lies in band 0 while the neighbor lies in band 1, so the neighbor is
                    // skipped.
                    var neighborUnderFloor = GetFloorIndex(neighborUnder.Position, mistFloorHeight);
                    var neighborFloor = GetFloorIndex(neighbor.Position, mistFloorHeight);

                    if (neighborUnderFloor == neighborFloor)
                    {
                        mistFront.Add(neighbor);
                        addedNeighbors?.Add(neighbor);
                    }
                }
                else if (entity.IsTouchingGround)
                {
                    var oppositeDir = _oppositeDirections[mask];
                    var neighborOppositeNeighbor = GetVoxelInDirection(neighborUnder, oppositeDir);

                    if (neighborOppositeNeighbor == null)
                    {
                        mistFront.Add(neighbor);
                        addedNeighbors?.Add(neighbor);
                    }
                }
                else
                {
                    // Mist that is not touching ground spreads sideways into any remaining empty
                    // neighbor.
                    mistFront.Add(neighbor);
                    addedNeighbors?.Add(neighbor);
                }
            }
        }

        /// <summary>
        /// Adds to fireFront the horizontal neighbors fire may take next, and records the mist
        /// above the source and above each added neighbor in _emptyFront.
        /// </summary>
        private void AddNeighborsToFireFront(HashSet<TacticalVoxel> fireFront, TacticalVoxel voxel)
        {
            UpdateEmptyFrontAboveVoxel(voxel);

            for (var i = 0; i < _neighborsMasks.Length - 2; i++)
            {
                var mask = (int)_neighborsMasks[i];
                var neighbor = GetVoxelInDirection(voxel, _directions[mask]);

                // Cells whose previous type was Fire are not added. Fire outranks Mist and Empty,
                // ties with Fire and loses to Goo.
                if (neighbor == null
                    || neighbor.GetPrevVoxelType() == TacticalVoxelType.Fire
                    || CompareVoxelTypes(TacticalVoxelType.Fire, neighbor.GetVoxelType()) <= 0
                    || fireFront.Contains(neighbor))
                {
                    continue;
                }

                // A reachable cell below means the neighbor hangs in open air, so fire does not
                // spread there; only cells resting on a floor or the grid bottom are taken.
                if (GetVoxelInDirection(neighbor, Down) != null)
                {
                    continue;
                }

                fireFront.Add(neighbor);
                // Example: a source with CurrentDamage 10 and FireDamageDecrement 2 gives 8. The
                // first fire voxel to reach a cell sets its damage, because later visits are
                // skipped by the Contains check.
                neighbor.PropagationFireDamage =
                    ((FireVoxelManager)voxel.VoxelManager).CurrentDamage -
                    VoxelMatrixData.FireDamageDecrement;

                UpdateEmptyFrontAboveVoxel(neighbor);
            }
        }

        /// <summary>
        /// Walks up from voxel until a floor, wall, missing slot or the grid top stops it,
        /// recording every non-empty voxel that fire outranks; among the ranked types that is only
        /// Mist. Voxels of other types do not stop the walk.
        /// </summary>
        private void UpdateEmptyFrontAboveVoxel(TacticalVoxel voxel)
        {
            var verticalNeighbor = GetVoxelInDirection(voxel, Up);

            while (verticalNeighbor != null)
            {
                if (verticalNeighbor.GetVoxelType() != TacticalVoxelType.Empty &&
                    CompareVoxelTypes(TacticalVoxelType.Fire, verticalNeighbor.GetVoxelType()) > 0)
                {
                    _emptyFront.Add(verticalNeighbor);
                }

                verticalNeighbor = GetVoxelInDirection(verticalNeighbor, Up);
            }
        }

        /// <summary>
        /// Steps repeatedly in dir with wall checks until the walk leaves the grid or is blocked,
        /// reporting whether any voxel on the way has the type; the origin itself is not checked.
        /// </summary>
        private bool AnyVoxelOfTypeInDirection(TacticalVoxelType type, TacticalVoxel origin, Vector3Int dir)
        {
            var neighbor = GetVoxelInDirection(origin, dir);

            while (neighbor != null)
            {
                if (neighbor.GetVoxelType() == type)
                {
                    return true;
                }

                neighbor = GetVoxelInDirection(neighbor, dir);
            }

            return false;
        }

        /// <summary>
        /// Counts the layers from voxel down to the lowest slot beneath it with no gap, ignoring
        /// walls. Example: a voxel at y 5 with slots down to y 2 and none at y 1 gives 5 - 2 + 1 =
        /// 4.
        /// </summary>
        private int GetVoxelHeight(TacticalVoxel voxel)
        {
            var toBottom = voxel;

            while (GetVoxelInDirection(toBottom, Down, false) != null)
            {
                toBottom = GetVoxel(toBottom.Indices + Down);
            }

            return voxel.Indices.y - toBottom.Indices.y + 1;
        }

        /// <summary>
        /// Returns the floor index of the specified position based on the lowest floor of the map.
        /// </summary>
        /// <returns>The floor index.</returns>
        /// <param name="position">Position.</param>
        /// <param name="floorHeight">Floor height.</param>
        private int GetFloorIndex(Vector3 position, float floorHeight)
        {
            // The baseline is _firstVoxel, so an index is only meaningful when compared with
            // another index from this method.
            var startPos = _firstVoxel.Position;
            var flooredVoxelPos = FloorPosition(position, BlobHeight);

            return Mathf.FloorToInt((flooredVoxelPos.y - startPos.y) / floorHeight);
        }

        /// <summary>
        /// Casts from half a blob above the voxel's position straight down for one blob, so it hits
        /// only a floor or wall within half a blob below that position. It overwrites the shared
        /// cast settings.
        /// </summary>
        private bool IsVoxelTouchingGround(TacticalVoxel voxel)
        {
            _floorsWallsCast.MaxDistance = BlobHeight;
            _floorsWallsCast.Ray = new Ray(voxel.Position + Vector3.up * BlobHeight / 2, Vector3.down);

            return _floorsWallsCast.Cast();
        }

        /// <summary>
        /// Computes the entity's min and max indices and whether any voxel touches ground. With
        /// both lists null it stops raycasting after the first grounded voxel; otherwise it
        /// raycasts every voxel and sorts them into the two lists. An entity with no voxels keeps
        /// int.MaxValue minimums and int.MinValue maximums.
        /// </summary>
        private void PopulateEntityMetaData(
            ref TacticalVoxelEntity entity,
            ref List<TacticalVoxel> voxelsTouchingGround,
            ref List<TacticalVoxel> voxelsNotTouchingGround)
        {
            var entityMinIndices = new Vector3Int(int.MaxValue, int.MaxValue, int.MaxValue);
            var entityMaxIndices = new Vector3Int(int.MinValue, int.MinValue, int.MinValue);
            var isEntityTouchingGround = false;

            foreach (var voxel in entity.Voxels)
            {
                if (entityMinIndices.x > voxel.Indices.x)
                {
                    entityMinIndices.x = voxel.Indices.x;
                }

                if (entityMaxIndices.x < voxel.Indices.x)
                {
                    entityMaxIndices.x = voxel.Indices.x;
                }

                if (entityMinIndices.y > voxel.Indices.y)
                {
                    entityMinIndices.y = voxel.Indices.y;
                }

                if (entityMaxIndices.y < voxel.Indices.y)
                {
                    entityMaxIndices.y = voxel.Indices.y;
                }

                if (entityMinIndices.z > voxel.Indices.z)
                {
                    entityMinIndices.z = voxel.Indices.z;
                }

                if (entityMaxIndices.z < voxel.Indices.z)
                {
                    entityMaxIndices.z = voxel.Indices.z;
                }

                if (voxelsTouchingGround == null && voxelsNotTouchingGround == null)
                {
                    if (isEntityTouchingGround)
                    {
                        // Only loop, if the IsTouchingGround states are not stored
                        continue;
                    }

                    isEntityTouchingGround = IsVoxelTouchingGround(voxel);

                    continue;
                }

                if (IsVoxelTouchingGround(voxel))
                {
                    isEntityTouchingGround = true;
                    voxelsTouchingGround.Add(voxel);
                }
                else
                {
                    voxelsNotTouchingGround.Add(voxel);
                }
            }

            entity.MinIndices = entityMinIndices;
            entity.MaxIndices = entityMaxIndices;
            entity.IsTouchingGround = isEntityTouchingGround;
        }

        /// <summary>
        /// Short form for callers that need only the entity fields; the same null variable is
        /// passed for both lists.
        /// </summary>
        private void PopulateEntityMetaData(ref TacticalVoxelEntity entity)
        {
            List<TacticalVoxel> tmp = null;
            PopulateEntityMetaData(ref entity, ref tmp, ref tmp);
        }

        /// <summary>
        /// Lazily yields the neighbors in the axis directions that neighborsMask selects and whose
        /// type matches voxelTypeMask. Empty neighbors pass only when the mask is Empty or All;
        /// other types need a bit in common with the mask.
        /// </summary>
        private IEnumerable<TacticalVoxel> GetNeighbors(
            TacticalVoxel origin,
            TacticalVoxelType voxelTypeMask,
            VoxelNeighborsMask neighborsMask = VoxelNeighborsMask.All,
            bool checkForObstacles = true)
        {
            foreach (var mask in _neighborsMasks)
            {
                if ((mask & neighborsMask) == 0)
                {
                    continue;
                }

                var dir = _directions[(int)mask];
                var voxel = GetVoxelInDirection(origin, dir, checkForObstacles);

                if (voxel != null &&
                    ((voxel.GetVoxelType() == TacticalVoxelType.Empty &&
                      (voxelTypeMask == TacticalVoxelType.Empty || voxelTypeMask == TacticalVoxelType.All)) ||
                     (voxel.GetVoxelType() & voxelTypeMask) != 0))
                {
                    yield return voxel;
                }
            }
        }

        /// <summary>
        /// Returns the voxel one step away, or null when the step leaves the grid, lands on an
        /// empty slot or, with checkForObstacles, crosses a floor or wall.
        /// </summary>
        private TacticalVoxel GetVoxelInDirection(
            TacticalVoxel origin,
            Vector3Int dir,
            bool checkForObstacles = true)
        {
            var voxelPos = origin.Indices + dir;

            if (!AreIndicesInBounds(voxelPos))
            {
                return null;
            }

            var voxel = GetVoxel(voxelPos);

            if (voxel != null)
            {
                if (!checkForObstacles)
                {
                    return voxel;
                }

                // The ray starts half a blob above the origin's position. Vertical steps cast one
                // blob height and horizontal steps one unit, matching the spacing on each axis.
                _floorsWallsCast.Ray = new Ray(origin.Position + Vector3.up * origin.Scale.y / 2, dir.ToVector3());
                var isVertical = Utl.Equals(Mathf.Abs(Vector3.Dot(_floorsWallsCast.Ray.direction, Vector3.up)), 1, 0.01f);
                _floorsWallsCast.MaxDistance = isVertical ? origin.Scale.y : 1;

                if (!_floorsWallsCast.Cast())
                {
                    return voxel;
                }
            }

            return null;
        }

        /// <summary>
        /// Maps a world position to grid indices relative to Bounds.min, without a bounds check.
        /// Example: x 7.6 with Bounds.min.x 3 floors to 7 and gives index 4; y is divided by
        /// BlobHeight after a small upward nudge.
        /// </summary>
        private Vector3Int GetIndices(Vector3 pos)
        {
            var flooredPos = FloorPosition(pos, BlobHeight);

            return new Vector3Int(
                Mathf.FloorToInt(flooredPos.x - Bounds.min.x),
                Mathf.FloorToInt((flooredPos.y - Bounds.min.y + 0.02f) / BlobHeight),
                Mathf.FloorToInt(flooredPos.z - Bounds.min.z)
            );
        }

        /// <summary>
        /// y varies fastest, then x, then z. Example: dimensions (10, 4, 8) and indices (2, 1, 3)
        /// give 1 + 4 * (2 + 10 * 3) = 129. The serialized array is laid out this way, so changing
        /// the formula scrambles restored grids.
        /// </summary>
        private int GetIndex(int x, int y, int z) => y + _dimensions.y * (x + _dimensions.x * z);
        private int GetIndex(Vector3Int indices) => GetIndex(indices.x, indices.y, indices.z);

        /// <summary>
        /// Lazily filters the current entities by the type bits of their first voxel; the result
        /// reads _entities when enumerated, so an update in between changes it.
        /// </summary>
        public IEnumerable<TacticalVoxelEntity> GetEntities(TacticalVoxelType mask = TacticalVoxelType.All)
        {
            return _entities.Where(en => (en.Voxels[0].GetVoxelType() & mask) != 0);
        }

        /// <summary>
        /// Returns null for out-of-range indices as well as for empty slots.
        /// </summary>
        private TacticalVoxel GetVoxel(int x, int y, int z)
        {
            if (!AreIndicesInBounds(x, y, z))
            {
                return null;
            }

            return _voxels[GetIndex(x, y, z)];
        }

        private TacticalVoxel GetVoxel(Vector3Int indices) => GetVoxel(indices.x, indices.y, indices.z);
        public TacticalVoxel GetVoxel(Vector3 pos) => GetVoxel(GetIndices(pos));

        /// <summary>
        /// Moves the found cell blobHeight whole layers up, or down when negative.
        /// </summary>
        public TacticalVoxel GetVoxel(Vector3 pos, int blobHeight)
        {
            var indices = GetIndices(pos);

            indices.y += blobHeight;

            return GetVoxel(indices);
        }

        /// <summary>
        /// Snaps the bounds like GenerateVoxelMatrix but to blob layers in y, samples one point per
        /// cell and yields the voxels found, skipping empty slots. Bounds is a struct, so the
        /// caller's value is unchanged. Example: x from 2.3 to 4.8 snaps to 2 to 5 and samples 2.5,
        /// 3.5 and 4.5.
        /// </summary>
        public IEnumerable<TacticalVoxel> GetVoxels(Bounds bounds)
        {
            bounds.min = new Vector3(
                Mathf.CeilToInt(bounds.min.x - 0.5f),
                Mathf.FloorToInt(bounds.min.y / BlobHeight) * BlobHeight,
                Mathf.CeilToInt(bounds.min.z - 0.5f)
            );

            bounds.max = new Vector3(
                Mathf.FloorToInt(bounds.max.x + 0.5f),
                Mathf.CeilToInt(bounds.max.y / BlobHeight) * BlobHeight,
                Mathf.FloorToInt(bounds.max.z + 0.5f)
            );

            var xVoxels = (int)bounds.size.x;
            var yVoxels = (int)(bounds.size.y / BlobHeight);
            var zVoxels = (int)bounds.size.z;

            for (var x = 0; x < xVoxels; x++)
            {
                for (var y = 0; y < yVoxels; y++)
                {
                    for (var z = 0; z < zVoxels; z++)
                    {
                        var pos = new Vector3(
                            bounds.min.x + 0.5f + x,
                            bounds.min.y + 0.5f + y * BlobHeight,
                            bounds.min.z + 0.5f + z
                        );

                        var voxel = GetVoxel(pos);

                        if (voxel != null)
                        {
                            yield return voxel;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields voxels from a square of columns 2 * horizontalRadius + 1 wide, from the origin
        /// layer up through height layers. Circular mode drops voxels whose rounded 3D distance
        /// from originPos exceeds the radius, which can also cut upper layers. Example: radius 1
        /// and height 2 cover up to 18 voxels.
        /// </summary>
        public IEnumerable<TacticalVoxel> GetVoxels(
            Vector3 originPos,
            int horizontalRadius,
            int height,
            bool circular = false)
        {
            var origin = GetVoxel(originPos);
            var startPos = origin.Indices;

            for (var x = startPos.x - horizontalRadius; x <= startPos.x + horizontalRadius; x++)
            {
                for (var y = startPos.y; y < startPos.y + height; y++)
                {
                    for (var z = startPos.z - horizontalRadius; z <= startPos.z + horizontalRadius; z++)
                    {
                        var voxel = GetVoxel(x, y, z);

                        if (circular && voxel != null)
                        {
                            var distanceToOrigin = Mathf.RoundToInt((voxel.Position - originPos).magnitude);

                            if (distanceToOrigin > horizontalRadius)
                                continue;
                        }

                        if (voxel != null)
                        {
                            yield return voxel;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ranks Goo above Fire above Mist above Empty. A positive result means type1 overrides
        /// type2, a negative one means it yields, and zero means the two are equal or not ranked
        /// against each other. Example: (Fire, Mist) gives 1, (Fire, Goo) gives -1, (Goo, Goo)
        /// gives 0.
        /// </summary>
        public int CompareVoxelTypes(TacticalVoxelType type1, TacticalVoxelType type2)
        {
            if (type1 == TacticalVoxelType.Mist && type2 == TacticalVoxelType.Fire)
                return -1;
            if (type1 == TacticalVoxelType.Mist && type2 == TacticalVoxelType.Goo)
                return -1;
            if (type1 == TacticalVoxelType.Fire && type2 == TacticalVoxelType.Mist)
                return 1;
            if (type1 == TacticalVoxelType.Fire && type2 == TacticalVoxelType.Goo)
                return -1;
            if (type1 == TacticalVoxelType.Goo && type2 == TacticalVoxelType.Mist)
                return 1;
            if (type1 == TacticalVoxelType.Goo && type2 == TacticalVoxelType.Fire)
                return 1;

            // 1 has empty
            if (type1 != TacticalVoxelType.Empty && type2 == TacticalVoxelType.Empty)
                return 1;
            // 2 has empty
            if (type1 == TacticalVoxelType.Empty && type2 != TacticalVoxelType.Empty)
                return -1;

            return 0;
        }

        /// <summary>
        /// True when pos maps to a cell inside the grid, whether or not a voxel exists there.
        /// </summary>
        public bool IsPositionInBounds(Vector3 pos)
        {
            var index = GetIndices(pos);
            return AreIndicesInBounds(index);
        }

        private bool AreIndicesInBounds(int x, int y, int z)
        {
            if (x < 0 || x >= _dimensions.x || y < 0 || y >= _dimensions.y || z < 0 || z >= _dimensions.z)
            {
                return false;
            }

            return true;
        }

        private bool AreIndicesInBounds(Vector3Int indices) => AreIndicesInBounds(indices.x, indices.y, indices.z);

        /// <summary>
        /// Keeps the goo status matched to whether the actor touches goo at pos: it is applied once
        /// when missing and removed when the actor no longer touches goo. Actors without a status
        /// component are left alone.
        /// </summary>
        public void UpdateGooedStatus(TacticalActorBase actor, Vector3 pos)
        {
            if (actor.Status == null)
            {
                return;
            }

            var gooedStatus = actor.Status.GetStatus<GooedStatus>();

            if (actor.TacticalPerceptionBase.IsTouchingVoxel(TacticalVoxelType.Goo, pos))
            {
                if (gooedStatus == null)
                {
                    actor.Status.ApplyStatus(VoxelMatrixData.GooStatusDef, null);
                }
            }
            else if (gooedStatus != null)
            {
                actor.Status.UnapplyStatus(gooedStatus);
            }
        }

        /// <summary>
        /// Ignored during the window after a restore. Fire damage is applied once per move, through
        /// the first touched fire voxel's manager, however many fire voxels are touched; goo status
        /// is then refreshed for the new tile.
        /// </summary>
        private void OnActorMovedInNewTile(TacticalActorBase actor, Vector3 oldTilePos, Vector3 newTilePos)
        {
            if (_duringDeserialization)
            {
                return;
            }

            _touchedFireVoxels.Clear();

            if (actor.TacticalPerceptionBase != null &&
                actor.TacticalPerceptionBase.IsTouchingVoxel(TacticalVoxelType.Fire, newTilePos, _touchedFireVoxels))
            {
                ((FireVoxelManager)_touchedFireVoxels[0].VoxelManager).ApplyFireDamageToActor(actor);
            }

            UpdateGooedStatus(actor, newTilePos);
        }

        /// <summary>
        /// Snaps x and z down to whole units and y down to a multiple of blobHeight, after rounding
        /// y to one decimal and nudging it up. Example: y 2.3999996 becomes 2.42, and with a blob
        /// height of 1.2 it snaps to 2.4 instead of 1.2.
        /// </summary>
        private static Vector3 FloorPosition(Vector3 pos, float blobHeight)
        {
            // Round pos.y, since MaxHeightInBlobs are scaled by BlobHeight and height modulo doesn't work if it's 2.3999996 for example
            // instead of 2.4
            pos.y = (float)Math.Round(pos.y, 1) + 0.02f;

            return new Vector3(
                Mathf.Floor(pos.x),
                Mathf.Floor(pos.y / blobHeight) * blobHeight,
                Mathf.Floor(pos.z));
        }

        #endregion

        #region Serialization Helpers

        /// <summary>
        /// Custom create hook for deserialization; it returns the component already in the active
        /// scene instead of a new one, so saved fields land on the scene's existing instance.
        /// </summary>
        [SerializeCustomCreate]
        public static TacticalVoxelMatrix CreateVoxelMatrix(SerializedObjectData serObj)
        {
            return GameUtl.LevelComponentOf<TacticalVoxelMatrix>(SceneManager.GetActiveScene());
        }

        #endregion

        #region Mist Debug Cheats

        /// <summary>
        /// Console command that spawns a blob of mist, fire or goo at the tile under the cursor.
        /// Optional integers give a vertical offset in blob layers, a horizontal radius (default 0)
        /// and a height in layers (default 1); the fill is square, not circular, and a non-numeric
        /// value makes int.Parse throw.
        /// </summary>
        [ConsoleCommand(Command = "spawn_voxel",
            Description = "[type] [vPos] [hRadius] [height] - spawns a blob at the cursor position")]
        public static void SpawnBlobCmd(IConsole console, params string[] parameters)
        {
            var cursor = GameUtl.CurrentLevel()?.GetComponent<TacticalLevelController>()?.View;

            if (cursor != null)
            {
                var type = TacticalVoxelType.Empty;

                if (parameters.Length > 0)
                {
                    switch (parameters[0])
                    {
                        case "mist":
                            type = TacticalVoxelType.Mist;
                            break;
                        case "fire":
                            type = TacticalVoxelType.Fire;
                            break;
                        case "goo":
                            type = TacticalVoxelType.Goo;
                            break;
                    }
                }

                // A missing or unknown type name leaves Empty, which is rejected here.
                if (type == TacticalVoxelType.Empty)
                {
                    console.WriteLine("Invalid blob type. Valid types: mist, fire, goo");
                    return;
                }

                var verticalOffset = 0;

                if (parameters.Length > 1)
                {
                    verticalOffset = int.Parse(parameters[1]);
                }

                var horizontalRadius = 0;

                if (parameters.Length > 2)
                {
                    horizontalRadius = int.Parse(parameters[2]);
                }

                var height = 1;

                if (parameters.Length > 3)
                {
                    height = int.Parse(parameters[3]);
                }

                var selectedTile = cursor.SelectAtCursor();
                var voxelMatrix = GameUtl.CurrentLevel()?.GetComponent<TacticalVoxelMatrix>();

                voxelMatrix.SpawnBlob_Internal(
                    type,
                    selectedTile.ActionGridPos + Vector3.up * verticalOffset * voxelMatrix.BlobHeight,
                    horizontalRadius,
                    height,
                    false);
            }
        }

        /// <summary>
        /// Console command that empties the voxel at the cursor tile, optionally shifted by a
        /// number of blob layers.
        /// </summary>
        [ConsoleCommand(Command = "despawn_voxel", Description = " - despawns a blob at the cursor position")]
        public static void DespawnMistBlobCmd(IConsole console, params string[] parameters)
        {
            var cursor = GameUtl.CurrentLevel()?.GetComponent<TacticalLevelController>()?.View;

            if (cursor != null)
            {
                var verticalOffset = 0;

                if (parameters.Length > 0)
                {
                    verticalOffset = int.Parse(parameters[0]);
                }

                var selectedTile = cursor.SelectAtCursor();
                var voxelMatrix = GameUtl.CurrentLevel()?.GetComponent<TacticalVoxelMatrix>();

                voxelMatrix.DespawnBlob(selectedTile.ActionGridPos + Vector3.up * verticalOffset * voxelMatrix.BlobHeight);
            }
        }

        /// <summary>
        /// Console command that draws, for five seconds, a white cube on every voxel mist would
        /// cover after the given number of passes from the cursor tile; the grid itself does not
        /// change.
        /// </summary>
        [ConsoleCommand(Command = "get_mist_voxels_for_propagation_iterations",
            Description = "[iterations] - get the voxels for number of propagation iterations starting from the mouse cursor")]
        public static void GetVoxelsForPropagationIterationsCmd(IConsole console, int iterations)
        {
            var cursor = GameUtl.CurrentLevel()?.GetComponent<TacticalLevelController>()?.View;

            if (cursor != null)
            {
                var selectedTile = cursor.SelectAtCursor();
                var result =
                    GameUtl.CurrentLevel().GetComponent<TacticalVoxelMatrix>().GetMistVoxelsForPropagationIterations(
                        selectedTile.ActionGridPos, iterations);

                foreach (var voxel in result)
                {
                    UnityDebugDraw.Instance.UnitCube(voxel.Position, voxel.Scale, Color.white, 5f);
                }
            }
        }

        /// <summary>
        /// Console command that converts the whole current mist front at once and then updates the
        /// matrix.
        /// </summary>
        [ConsoleCommand(Command = "propagate_mist", Description = " - propagates the mist entities")]
        public static void PropagateMistCmd(IConsole console)
        {
            var voxelMatrix = GameUtl.CurrentLevel()?.GetComponent<TacticalVoxelMatrix>();
            voxelMatrix.PropagateFront(voxelMatrix._mistFront, TacticalVoxelType.Mist);
        }

        /// <summary>
        /// Console command that converts the whole fire front, then sets the damage of every fire
        /// voxel in the entities to the maximum from the fire damage effect.
        /// </summary>
        [ConsoleCommand(Command = "propagate_fire", Description = " - propagates the fire entities")]
        public static void PropagateFireCmd(IConsole console)
        {
            var voxelMatrix = GameUtl.CurrentLevel()?.GetComponent<TacticalVoxelMatrix>();
            voxelMatrix.PropagateFront(voxelMatrix._fireFront, TacticalVoxelType.Fire);

            foreach (var entity in voxelMatrix._entities)
            {
                if (entity.Voxels[0].GetVoxelType() != TacticalVoxelType.Fire)
                {
                    continue;
                }

                foreach (var voxel in entity.Voxels)
                {
                    ((FireVoxelManager)voxel.VoxelManager).CurrentDamage =
                        voxelMatrix.VoxelMatrixData.FireDamageEffectDef.MaximumDamage;
                }
            }
        }

        /// <summary>
        /// Console command for debug draw flags. With only a flag name it prints that flag, and an
        /// unknown name prints False; with a second value it sets the flag from a bool or from an
        /// integer, where non-zero means true. A second value that parses as neither changes
        /// nothing, and unknown names are ignored.
        /// </summary>
        [ConsoleCommand(Command = "debug_voxel_matrix",
            Description =
                "(mapbounds/voxels/mistfront/firefront/emptyfront/firehealth/entities/actorbounds/mistspawners) [bool] enable/disable mist debug draws")]
        public static void DebugDrawAI(IConsole console, params string[] parameters)
        {
            if (parameters.Length == 0)
            {
                console.WriteLine("Context parameter is required - (mapbounds/voxels/mistfront/firefront/emptyfront/firehealth/entities/actorbounds/mistspawners/soundemitters)");
                return;
            }

            if (parameters.Length == 1)
            {
                var value = false;

                if (parameters[0] == "mapbounds")
                {
                    value = CtxVoxelMatrix.DrawMapBounds;
                }
                else if (parameters[0] == "voxels")
                {
                    value = CtxVoxelMatrix.DrawVoxels;
                }
                else if (parameters[0] == "mistfront")
                {
                    value = CtxVoxelMatrix.DrawMistFront;
                }
                else if (parameters[0] == "firefront")
                {
                    value = CtxVoxelMatrix.DrawFireFront;
                }
                else if (parameters[0] == "emptyfront")
                {
                    value = CtxVoxelMatrix.DrawEmptyFront;
                }
                else if (parameters[0] == "firehealth")
                {
                    value = CtxVoxelMatrix.DrawFireHealth;
                }
                else if (parameters[0] == "entities")
                {
                    value = CtxVoxelMatrix.DrawEntities;
                }
                else if (parameters[0] == "actorbounds")
                {
                    value = CtxVoxelMatrix.DrawActorBounds;
                }
                else if (parameters[0] == "mistspawners")
                {
                    value = CtxVoxelMatrix.DrawMistSpawners;
                }
                else if (parameters[0] == "soundemitters")
                {
                    value = CtxVoxelMatrix.DrawSoundEmitters;
                }

                console.WriteLine("Draw {0}: {1}", parameters[0], value);
            }
            else if (bool.TryParse(parameters[1], out var boolValue))
            {
                switch (parameters[0])
                {
                    case "mapbounds":
                        CtxVoxelMatrix.DrawMapBounds = boolValue;
                        break;
                    case "voxels":
                        CtxVoxelMatrix.DrawVoxels = boolValue;
                        break;
                    case "mistfront":
                        CtxVoxelMatrix.DrawMistFront = boolValue;
                        break;
                    case "firefront":
                        CtxVoxelMatrix.DrawFireFront = boolValue;
                        break;
                    case "emptyfront":
                        CtxVoxelMatrix.DrawEmptyFront = boolValue;
                        break;
                    case "firehealth":
                        CtxVoxelMatrix.DrawFireHealth = boolValue;
                        break;
                    case "entities":
                        CtxVoxelMatrix.DrawEntities = boolValue;
                        break;
                    case "actorbounds":
                        CtxVoxelMatrix.DrawActorBounds = boolValue;
                        break;
                    case "mistspawners":
                        CtxVoxelMatrix.DrawMistSpawners = boolValue;
                        break;
                    case "soundemitters":
                        CtxVoxelMatrix.DrawSoundEmitters = boolValue;
                        break;
                }
            }
            else if (int.TryParse(parameters[1], out var intValue))
            {
                switch (parameters[0])
                {
                    case "mapbounds":
                        CtxVoxelMatrix.DrawMapBounds = intValue != 0;
                        break;
                    case "voxels":
                        CtxVoxelMatrix.DrawVoxels = intValue != 0;
                        break;
                    case "mistfront":
                        CtxVoxelMatrix.DrawMistFront = intValue != 0;
                        break;
                    case "firefront":
                        CtxVoxelMatrix.DrawFireFront = intValue != 0;
                        break;
                    case "emptyfront":
                        CtxVoxelMatrix.DrawEmptyFront = intValue != 0;
                        break;
                    case "firehealth":
                        CtxVoxelMatrix.DrawFireHealth = intValue != 0;
                        break;
                    case "entities":
                        CtxVoxelMatrix.DrawEntities = intValue != 0;
                        break;
                    case "actorbounds":
                        CtxVoxelMatrix.DrawActorBounds = intValue != 0;
                        break;
                    case "mistspawners":
                        CtxVoxelMatrix.DrawMistSpawners = intValue != 0;
                        break;
                    case "soundemitters":
                        CtxVoxelMatrix.DrawSoundEmitters = intValue != 0;
                        break;
                }
            }
        }

        /// <summary>
        /// Console command that sets the blob intensity of the voxel under the cursor, or reports
        /// that there is no voxel there.
        /// </summary>
        [ConsoleCommand(Command = "set_voxel_intensity", Description = "Set a voxel's intensity ")]
        public static void SetVoxelIntensityCmd(IConsole console, float intensity)
        {
            var cursor = GameUtl.CurrentLevel()?.GetComponent<TacticalLevelController>()?.View;
            var voxelMatrix = GameUtl.CurrentLevel()?.GetComponent<TacticalVoxelMatrix>();
            var selectedTile = cursor.SelectAtCursor();
            var voxel = voxelMatrix.GetVoxel(selectedTile.ActionGridPos);

            if (voxel == null)
            {
                console.WriteLine("No voxel blob under cursor");
                return;
            }

            voxel.BlobComponent.SetIntensity(intensity);
        }

        #endregion
    }
}
