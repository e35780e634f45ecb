/*
 * Asset definition listing the edge-decoration and effect prefabs of a destructable material, plus
 * the tactical event tied to its destruction. GibsCache.LoadCacheAndDecorations instantiates these
 * prefabs.
 */
using Base.Defs;
using PhoenixPoint.Tactical.Eventus;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.Destruction
{
    [CreateAssetMenu(fileName = "DestructableMaterialDef", menuName = "Defs/Levels/Destruction/DestructableMaterialDef")]
    public class DestructableMaterialDef : BaseDef
    {
        public GameObject[] HorizontalWallEdgeDecorations;
        public GameObject[] VerticalWallEdgeDecorations;
        public GameObject[] FloorEdgeDecorations;
        public GameObject[] Effects;

        public TacticalEventDef DestructionEvent;
    }
}
