using Base.Serialization.General;
using Base.Defs;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities {
    /// <summary>
    /// A component to react and raise eventus events, for TacticalActorBase objects and above.
    /// </summary>
    [CreateAssetMenu(fileName = "TacActorBaseEventusComponent", menuName = "Defs/Entities/TacActorBaseEventusComponent")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class TacActorBaseEventusComponentDef : ObjectDef {
        
    }
}
