namespace PhoenixPoint.Tactical.View.ViewStates
{
    using Base.Utils.Maths;
    using PhoenixPoint.Tactical.Entities;
    using UnityEngine;

    /// <summary>Contains info about selection target position in tactical view.</summary>
    public class ForcedSelectionTarget
    {
        public Vector3? Position;
        public TacticalActor Actor;

        /// <summary>Returns true if position is matching specified position.</summary>
        public bool CheckSelectionTarget(Vector3 position)
        {
            // An unset position never matches, and a set one matches within a tolerance of 0.25.
            return Position == null ? false : Utl.Equals(Position.Value, position, 0.25f);
        }

        /// <summary>Returns true if actor is matching specified actor.</summary>
        public bool CheckSelectionTarget(TacticalActor actor)
        {
            // An unset actor never matches, even when a null actor is passed.
            return Actor == null ? false : Actor.Equals(actor);
        }
    }
}
