/*
 * Callbacks that give a move's cost factor, the maximum factor for given areas, and a check on
 * whether a position can be straightened.
 */
using UnityEngine;

namespace Base.Levels.Nav
{
    public interface INavCostFactorFuncs
    {
        float CostFactorFunc(Vector3 srcPos, Vector3 dstPos, NavAreas areas);
        float MaxCostFactorFunc(NavAreas areas);
        bool CanStraightenPositionFunc(Vector3 pos, NavAreas areas);
    }
}
