/*
 * Def for a standalone nav obstacle, naming the agent type whose settings shape it.
 */
using Base.Defs;
using UnityEngine;

namespace Base.Entities
{
    [CreateAssetMenu(fileName = "NavObstacleComponentDef", menuName = "Defs/Entities/NavObstacleComponentDef")]
    public class NavObstacleComponentDef : ObjectDef
    {
        public string AgentType;
    }
}
