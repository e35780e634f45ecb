/*
 * Path corner that carries the NavLink of the segment starting here.
 */
using Base.Levels.Nav;
using UnityEngine;

namespace Base.Levels
{
    public 
    class NavMeshPathNode : PathNode
    {
        public NavLink NavLink;
    }
}
