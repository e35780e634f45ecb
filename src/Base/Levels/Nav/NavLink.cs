/*
 * Abstract navigation link exposing its endpoints, direction flag, permitted areas and holding
 * game object.
 */
using UnityEngine;

namespace Base.Levels.Nav
{
    public abstract class NavLink
    {
        public abstract Vector3 GetStart();
        public abstract Vector3 GetEnd();
        public abstract bool GetBidirectional();
        public abstract NavAreas GetValidAreas();
        public abstract GameObject GetHolder();
    }
}
