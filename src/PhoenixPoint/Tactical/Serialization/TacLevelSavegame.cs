/*
 * Packs the tactical level's state into one Data object for saving and, on load, hands the level
 * instance data back to the level controller. Initialize must run first, because both
 * GetObjectsToWrite and SetReadObjects go through the TacticalLevel it looks up. Saving gathers
 * the level's instance data, the destructables under the map's navigable root that are not marked
 * to be skipped, all actors on the map, the voxel matrix and the dark volumes manager. Loading
 * expects exactly one deserialized object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Defs;
using Base.Serialization;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.Destruction;
using PhoenixPoint.Tactical.Levels.Mist;
using PhoenixPoint.Tactical.Levels.TacticalLevelLights;

namespace PhoenixPoint.Tactical.Serialization
{
    public class TacLevelSavegame : DefineableBehavior, ISavegameProvider
    {
        public DefRepository Repo;

        public TacLevelSavegameDef TacLevelSavegameDef
        {
            get
            {
                return this.Def<TacLevelSavegameDef>();
            }
        }

        public TacticalLevelController TacticalLevel { get; protected set; }

        public override void Initialize()
        {
            base.Initialize();
            // Taken from the game object, not from this level's own GameObject.
            this.Repo = GameUtl.Game().GetComponent<DefRepository>();
            // Looked up on the same GameObject as this component.
            this.TacticalLevel = base.GetComponent<TacticalLevelController>();
        }

        public IEnumerable<object> GetObjectsToWrite()
        {
            // Destructables are gathered with a stable child search, and those flagged
            // IgnoreSerialization are dropped.
            TacLevelSavegame.Data serializableData = new TacLevelSavegame.Data
            {
                LevelInstanceData = this.TacticalLevel.RecordInstanceData(),
                Destructables = UnityUtil.GetComponentsInChildrenStable<DestructableBase>(this.TacticalLevel.Map.NavigableRoot.transform).Where((DestructableBase db) => !db.IgnoreSerialization).ToList<DestructableBase>(),
                Actors = this.TacticalLevel.Map.GetActors<TacticalActorBase>(null).ToList<TacticalActorBase>(),
                VoxelMatrix = this.TacticalLevel.VoxelMatrix,
                DarkVolumesManager = this.TacticalLevel.GetComponent<DarkVolumesManager>()
            };
            // The savegame provider contract works on a sequence, so the single Data object is
            // wrapped in one.
            return Global.Enumerate<TacLevelSavegame.Data>(serializableData);
        }

        public void SetReadObjects(IEnumerable<object> deserialized)
        {
            // Single throws if the sequence holds no objects or more than one, so a save must
            // contain exactly the one Data written above.
            TacLevelSavegame.Data data = (TacLevelSavegame.Data)deserialized.Single<object>();
            // Of the loaded fields, only LevelInstanceData is applied by this method.
            InstanceDataComponent.SetInstanceData<TacLevelInstanceData>(this.TacticalLevel.gameObject, data.LevelInstanceData);
        }

        [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
        public class Data
        {
            public TacLevelInstanceData LevelInstanceData;

            public List<DestructableBase> Destructables;

            public List<TacticalActorBase> Actors;

            public TacticalVoxelMatrix VoxelMatrix;

            public DarkVolumesManager DarkVolumesManager;
        }
    }
}
