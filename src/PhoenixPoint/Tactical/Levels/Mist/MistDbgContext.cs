/*
 * Debug context holding flags that choose which parts of the mist voxel system are drawn, such as
 * voxels, fronts, fire health, entities, actor bounds, spawners and sound emitters.
 */
using Base.Utils.Dbg;

namespace PhoenixPoint.Tactical.Levels.Mist
{
    public class MistDbgContext : DbgContext
    {
        public bool DrawMapBounds;
        public bool DrawVoxels;
        public bool DrawMistFront;
        public bool DrawFireFront;
        public bool DrawEmptyFront;
        public bool DrawFireHealth;
        public bool DrawEntities;
        public bool DrawActorBounds;
        public bool DrawMistSpawners;
        public bool DrawSoundEmitters;
        public MistDbgContext(DbgContext parent, string name, bool enableDraw = false) : base(parent, name, enableDraw)
        {
            
        }
    }
}
