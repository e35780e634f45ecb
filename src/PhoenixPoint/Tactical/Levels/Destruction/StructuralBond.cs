/*
 * NonStructuralBond is an immutable pair of destructables. A StructuralBond is one end of a bond,
 * tied to its destructable and a direction, and linked to its partner end through AttachOther. An
 * end with no partner counts as bonded to the world.
 */
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels.Destruction
{
    public struct NonStructuralBond
    {
        private readonly DestructableBase _first;
        private readonly DestructableBase _second;

        public NonStructuralBond(DestructableBase first, DestructableBase second)
        {
            _first = first;
            _second = second;
        }
        public DestructableBase First()
        {
            return _first;
        }
        public DestructableBase Second()
        {
            return _second;
        }
    }

    public class StructuralBond
    {
        private readonly DestructableBase _attached;
        private StructuralBond _other;
        private readonly Cardinals _bondDir;

        public StructuralBond(DestructableBase attached, Cardinals dir)
        {
            _attached = attached;
            _bondDir = dir;
        }

        /// <summary>
        /// Links one way only. Each end must be attached to the other separately.
        /// </summary>
        public void AttachOther(StructuralBond other)
        {
            _other = other;
        }

        public DestructableBase Attached()
        {
            return _attached;
        }

        public StructuralBond Pair()
        {
            return _other;
        }

        /// <summary>
        /// True when no partner end has been attached.
        /// </summary>
        public bool IsWorldBond()
        {
            return _other == null;
        }

        public Cardinals CardinalDirection()
        {
            return _bondDir;
        }

        /// <summary>
        /// Forwards destruction of this end's owner to the partner end.
        /// </summary>
        public void ParentDestroyed()
        {
            _other.BondPairDestroyed();
        }

        public void BondPairDestroyed() { }
    }
}
