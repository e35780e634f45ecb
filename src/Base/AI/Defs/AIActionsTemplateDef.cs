/*
 * Set of action defs for an actor, evaluated in descending weight order.
 */
using UnityEngine;

namespace Base.AI.Defs
{
    [CreateAssetMenu(fileName = "AIActionsTemplateDef", menuName = "Defs/AI/AIActionsTemplateDef")]
    public class AIActionsTemplateDef : Base.Defs.BaseDef
    {
        public AIActionDef[] ActionDefs;
    }
}
