/*
 * Default navigation cost policy: every move and the maximum cost factor are 1, and every position
 * may be straightened, whatever the areas. Any two instances of exactly this type are equal, which
 * matches the constant hash code.
 */
using UnityEngine;

namespace Base.Levels.Nav
{
    public class DefaultNavCostFactorFuncs : INavCostFactorFuncs
    {
        public float CostFactorFunc(Vector3 srcPos, Vector3 dstPos, NavAreas areas)
        {
            return 1;
        }

        public float MaxCostFactorFunc(NavAreas areas)
        {
            return 1;
        }

        public bool CanStraightenPositionFunc(Vector3 pos, NavAreas areas)
        {
            return true;
        }

        public override bool Equals(object other)
        {
            return other?.GetType() == typeof(DefaultNavCostFactorFuncs);
        }

        public override int GetHashCode()
        {
            return 9873465;
        }
    }
}
