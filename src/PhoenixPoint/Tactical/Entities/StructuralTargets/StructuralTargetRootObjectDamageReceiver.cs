/*
 * Lets a root object of a structural target take hits and highlights as if it were the target
 * itself. Each damage-receiver and highlight call is forwarded to the assigned StructuralTarget,
 * except the aim point, which is this object's own AimPoint transform. StructuralTarget must be
 * assigned before any call, since no member checks it for null. GetArmor and GetAimPoint are
 * virtual, so a subclass can change armor or aiming while the rest stays forwarded.
 */
using Base.Entities.Statuses;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.StructuralTargets
{
    public class StructuralTargetRootObjectDamageReceiver : MonoBehaviour, IDamageReceiver, IHighlightable
    {
        /// <summary>
        /// Public field set from outside; every member except GetAimPoint dereferences it.
        /// </summary>
        public StructuralTarget StructuralTarget;

        public Transform AimPoint;

        public TacticalActorBase GetActor()
        {
            // Hands back the structural target as the actor, so a hit on this object counts
            // against that actor.
            return StructuralTarget;
        }

        public IDamageReceiver GetParent()
        {
            return StructuralTarget.GetParent();
        }

        public StatusStat GetHealth()
        {
            return StructuralTarget.GetHealth();
        }

        public virtual StatusStat GetArmor()
        {
            return StructuralTarget.GetArmor();
        }

        /// <summary>
        /// Damage goes straight to the structural target, so every receiver pointing at the same
        /// target feeds that one target.
        /// </summary>
        public void ApplyDamage(DamageResult damageResult)
        {
            StructuralTarget.ApplyDamage(damageResult);
        }

        /// <summary>
        /// Returns this object's own transform, which may be null when none is assigned, rather
        /// than the target's aim point.
        /// </summary>
        public virtual Transform GetAimPoint()
        {
            return AimPoint;
        }

        public string GetSlotName()
        {
            return StructuralTarget.GetSlotName();
        }

        public string GetDisplayName()
        {
            return StructuralTarget.DisplayName;
        }

        public float GetDamageMultiplierFor(DamageTypeBaseEffectDef damageType, object source = null)
        {
            return StructuralTarget.GetDamageMultiplierFor(damageType, source);
        }

        public DamageApplicationType GetApplicationType()
        {
            return StructuralTarget.GetApplicationType();
        }

        /// <summary>
        /// Highlighting any root object highlights the whole structural target, and the target's
        /// result is returned.
        /// </summary>
        public bool Highlight(bool highlight, bool friendly, bool ability)
        {
            return StructuralTarget.Highlight(highlight, friendly, ability);
        }

        public void SetSpecialShader(Shader shader)
        {
            StructuralTarget.SetSpecialShader(shader);
        }

        public IEnumerable<Renderer> GetHighlightableRenderers()
        {
            return StructuralTarget.GetHighlightableRenderers();
        }

        public bool HasHighlightGameTag(GameTagDef gameTag)
        {
            return StructuralTarget.HasHighlightGameTag(gameTag);
        }
    }
}
