/*
 * Asset definition that configures TacticalDemolitionComponent. It sets whether the component
 * enables itself on entering play, the force multiplier per unit moved, and the shape of the
 * demolition volume with the parameters for each shape.
 */
using Base.Defs;
using Base.Serialization.General;

namespace PhoenixPoint.Tactical.Entities
{
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    [UnityEngine.CreateAssetMenuAttribute(fileName = "TacticalDemolitionComponentDef", menuName = "Defs/Entities/TacticalDemolitionDef")]
    public class TacticalDemolitionComponentDef : ObjectDef
    {
        public bool AlwaysEnabled = true;
        public float DemolitionForce;
        /// <summary>
        /// Only the fields of the selected shape are read. Positions are offsets from the actor,
        /// and RectangleSize is a full size that gets halved to extents when cast.
        /// </summary>
        public TacticalDemolitionComponentDef.DemolitionShape DemolitionBodyShape;
        public UnityEngine.Vector3 RectangleCenter;
        public UnityEngine.Vector3 RectangleSize;
        public UnityEngine.Vector3 CapsuleStart;
        public UnityEngine.Vector3 CapsuleEnd;
        public float CapsuleRadius;
        public UnityEngine.Vector3 SphereCenter;
        public float SphereRadius;
        public enum DemolitionShape
        { Rectangle, Sphere, Capsule }
    }
}
