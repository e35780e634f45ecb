/*
 * Decides for each item aspect whether stat changes go through: body-part aspects are refused and
 * all others allowed. Applying the status marks the actor's usable hands dirty so they are
 * recomputed.
 */
using Base.Entities.Statuses;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Equipments;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
    [SerializeType(InheritCustomCreateFrom = typeof(TacStatus))]
    public class FreezeAspectStatsStatus : TacStatus
    {
        public bool ShouldChangeStats(TacticalItemAspectBase bodyPart)
        {
            if (bodyPart is BodyPartAspect)
            {
                return false;
            }
            return true;
        }

        public override void OnApply(StatusComponent statusComponent)
        {
            base.OnApply(statusComponent);
            TacticalActor.SetUsableHandsDirty();
        }
    }
}
