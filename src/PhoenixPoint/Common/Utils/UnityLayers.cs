/*
 * Builds one UnityLayer per named layer when the class is first used and combines them into int
 * bit masks, in which each set bit stands for one layer. The masks build on one another: floors,
 * then the three wall layers, then both together, then those plus Objects.
 */
using Base.Utils;
using UnityEngine;

namespace PhoenixPoint.Common.Utils
{
    /// <summary>
    /// The game's physics and render layers, looked up by name, and the masks that group them:
    /// the floors, the walls that stop each size of unit, and everything that blocks sight and
    /// shots.
    /// </summary>
    public static class UnityLayers
    {
        /// <summary>
        /// An empty mask with no layer bit set, made from the integer 0 by LayerMask's implicit
        /// conversion.
        /// </summary>
        public static readonly LayerMask None = 0;

        public static readonly UnityLayer Default = new UnityLayer("Default");
        public static readonly UnityLayer Characters = new UnityLayer("Characters");
        public static readonly UnityLayer Ragdolls = new UnityLayer("Ragdolls");
        public static readonly UnityLayer Objects = new UnityLayer("Objects");
        public static readonly UnityLayer Environment = new UnityLayer("Environment");
        public static readonly UnityLayer Floor = new UnityLayer("Floor");
        public static readonly UnityLayer WallsHumanoid = new UnityLayer("WallsHumanoid");
        public static readonly UnityLayer WallsMedMonster = new UnityLayer("WallsMedMonster");
        public static readonly UnityLayer WallsBigMonster = new UnityLayer("WallsBigMonster");
        public static readonly UnityLayer CameraCollider = new UnityLayer("CameraCollider");
        public static readonly UnityLayer Picking = new UnityLayer("Picking");
        public static readonly UnityLayer Selection = new UnityLayer("Selection");
        public static readonly UnityLayer Searchable = new UnityLayer("Searchable");
        public static readonly UnityLayer Mist = new UnityLayer("Mist");
        public static readonly UnityLayer SeeThroughPass = new UnityLayer("SeeThroughPass");
        public static readonly UnityLayer Beauty = new UnityLayer("Beauty");
        public static readonly UnityLayer Globe = new UnityLayer("Globe");
        public static readonly UnityLayer Sites = new UnityLayer("Sites");

        /// <summary>
        /// Static readonly fields are initialized in textual order, so these masks must stay below
        /// the layers and each must stay below the masks it combines, or they would read unset
        /// fields.
        /// </summary>
        public static readonly int FloorAllMask = Floor.Mask;
        public static readonly int WallsAllMask = WallsHumanoid | WallsMedMonster | WallsBigMonster;
        public static readonly int FloorWallsAll = FloorAllMask | WallsAllMask;
        public static readonly int BlockingAll = FloorWallsAll | Objects;
    }
}
