/*
 * Removes itself right after applying unless the goo can affect the actor. The actor must navigate
 * at least one of the def's DisabledNavAreas, and must be neither immune to the goo damage type
 * nor immune per ActorIsImmune. If the status stays, a notification is shown for tactical actors.
 */
using Base.Defs;
using Base.Entities.Statuses;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.View.ViewModules;
using Base.UI;
using Base.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
    [SerializeType(InheritCustomCreateFrom = typeof(TacStatus))]
    public class GooedStatus : TacStatus
    {
        public GooedStatusDef GooedStatusDef => (GooedStatusDef)BaseDef;

        public override void OnApply(StatusComponent statusComponent)
        {
            base.OnApply(statusComponent);

            if (this.TacticalActorBase.TacticalLevel.Map.INavMesh.GetNavAreas(this.GooedStatusDef.DisabledNavAreas).Intersects(this.TacticalActorBase.NavigationComponent.NavAreas) == false || this.TacticalActorBase.IsImmuneTo(this.GooedStatusDef.GooDamageType) || ActorIsImmune(TacticalActorBase))
            {
                this.RequestUnapply(statusComponent);
                return;
            }

            // TacticalActor can be null for an actor base that is not a tactical actor, so only
            // tactical actors get the notification.
            if (this.TacticalActor != null)
            {
                this.ShowStatusNotification();
            }
        }
    }
    [SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
    [CreateAssetMenu(fileName = "GooedStatusDef", menuName = "Defs/Statuses/GooedStatus")]
    public class GooedStatusDef : TacStatusDef
    {
        // NAV-MESH

        public string NavAgentToGetObstacleSizeFrom;
        /// <summary>
        /// Nav area names looked up through the level's nav mesh; the status stays only if the
        /// actor's own nav areas include at least one of them.
        /// </summary>
        public string[] DisabledNavAreas;


        public TacticalAbilityDef GooImmunityAbility;
        public PhoenixPoint.Tactical.Entities.Effects.DamageTypes.DamageTypeBaseEffectDef GooDamageType;

    }
}
