/*
 * Carries the origin and target of a camera shot, each as an optional transform plus a position,
 * along with the director node and an unmanaged flag. Clone gives a separate holder whose
 * references still point at the same objects. Equals compares only the placement. ToString builds
 * a one-line description that names the actor owning each transform when one is found.
 */
using Base.Cameras.CameraNodes;
using Base.Utils.Maths;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.Entities;
using UnityEngine;

namespace Base.Cameras
{
    /// <summary>
    /// Hint payload describing where a camera shot originates and what it targets.
    /// </summary>
    public class CameraDirectorParams
    {
        public CamDef CurrentDirectorNode;
        public virtual Transform Origin { get; set; }
        public virtual Vector3 OriginPosition { get; set; }
        public virtual Transform Target { get; set; }
        public virtual Vector3 TargetPosition { get; set; }
        public bool Unmanaged;

        public CameraDirectorParams Clone()
        {
            // Shallow copy; Transform references are shared.
            return MemberwiseClone() as CameraDirectorParams;
        }

        protected virtual string LogString()
        {
            // A null transform leaves out its whole part, so with no Origin the text starts with
            // ", OriginPosition: ...". The two positions and Unmanaged always appear.
            var ret = "";
            if (Origin != null)
            {
                ret += $"OriginTransform: {Origin.name}";
                var originActor = TacUtil.GetActorFromTransform<TacticalActorBase>(Origin);
                if (originActor != null)
                    ret += $" of {originActor.name}";
            }

            ret += $", OriginPosition: {OriginPosition}";

            if (Target != null)
            {
                ret += $", TargetTransform: {Target.name}";
                var targetActor = TacUtil.GetActorFromTransform<TacticalActorBase>(Target);
                if (targetActor != null)
                    ret += $" of {targetActor.name}";
            }

            ret += $", TargetPosition: {TargetPosition}";
            ret += $", Unmanaged: {Unmanaged}";
            return ret;
        }

        /// <summary>
        /// Transforms compare by reference and positions within 0.1 tolerance; CurrentDirectorNode
        /// and Unmanaged are ignored.
        /// </summary>
        public bool Equals(CameraDirectorParams other)
        {
            if (other == null)
                return false;

            // This only overloads Equals for this type: Equals(object), GetHashCode and == keep
            // reference semantics, so collections and operators don't use this comparison.
            return Origin == other.Origin && 
                   Utl.Equals(OriginPosition, other.OriginPosition, 0.1f) &&
                   Target == other.Target &&
                   Utl.Equals(TargetPosition, other.TargetPosition, 0.1f);
        }

        public override string ToString()
        {
            return LogString();
        }
    }
}
