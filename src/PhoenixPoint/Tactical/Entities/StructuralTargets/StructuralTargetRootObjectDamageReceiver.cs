using Base.Entities.Statuses;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.StructuralTargets
{
    // Token: 0x02000280 RID: 640
    public class StructuralTargetRootObjectDamageReceiver : MonoBehaviour, IDamageReceiver, IHighlightable
    {
        // Token: 0x04000878 RID: 2168
        public StructuralTarget StructuralTarget;

        // Token: 0x04000879 RID: 2169
        public Transform AimPoint;

        // Token: 0x06000F66 RID: 3942 RVA: 0x00015CD5 File Offset: 0x00013ED5
        public TacticalActorBase GetActor()
        {
            // Forwards every damage and highlight query to the owning structural target, so hits
            // on a root object count against that one target.
            return StructuralTarget;
        }

        // Token: 0x06000F67 RID: 3943 RVA: 0x00015CDD File Offset: 0x00013EDD
        public IDamageReceiver GetParent()
        {
            // Parent, health and armour are the target's own, so every root object shares one
            // health pool.
            return StructuralTarget.GetParent();
        }

        // Token: 0x06000F68 RID: 3944 RVA: 0x00015CEA File Offset: 0x00013EEA
        public StatusStat GetHealth()
        {
            return StructuralTarget.GetHealth();
        }

        // Token: 0x06000F69 RID: 3945 RVA: 0x00015CF7 File Offset: 0x00013EF7
        public virtual StatusStat GetArmor()
        {
            return StructuralTarget.GetArmor();
        }

        // Token: 0x06000F6A RID: 3946 RVA: 0x00015D04 File Offset: 0x00013F04
        public void ApplyDamage(DamageResult damageResult)
        {
            StructuralTarget.ApplyDamage(damageResult);
        }

        // Token: 0x06000F6B RID: 3947 RVA: 0x00015D12 File Offset: 0x00013F12
        public virtual Transform GetAimPoint()
        {
            // The aim point is the only value kept per root object; the rest come from
            // StructuralTarget, which must be set before any call.
            return AimPoint;
        }

        // Token: 0x06000F6C RID: 3948 RVA: 0x00015D1A File Offset: 0x00013F1A
        public string GetSlotName()
        {
            return StructuralTarget.GetSlotName();
        }

        // Token: 0x06000F6D RID: 3949 RVA: 0x00015D27 File Offset: 0x00013F27
        public string GetDisplayName()
        {
            return StructuralTarget.DisplayName;
        }

        // Token: 0x06000F6E RID: 3950 RVA: 0x00015D34 File Offset: 0x00013F34
        public float GetDamageMultiplierFor(DamageTypeBaseEffectDef damageType, object source = null)
        {
            // Damage multipliers are decided by the target, so resistances are the same whichever
            // root object is hit.
            return StructuralTarget.GetDamageMultiplierFor(damageType, source);
        }

        // Token: 0x06000F6F RID: 3951 RVA: 0x00015D43 File Offset: 0x00013F43
        public DamageApplicationType GetApplicationType()
        {
            return StructuralTarget.GetApplicationType();
        }

        // Token: 0x06000F70 RID: 3952 RVA: 0x00015D50 File Offset: 0x00013F50
        public bool Highlight(bool highlight, bool friendly, bool ability)
        {
            // Highlighting one root object highlights the whole target.
            return StructuralTarget.Highlight(highlight, friendly, ability);
        }

        // Token: 0x06000F71 RID: 3953 RVA: 0x00015D60 File Offset: 0x00013F60
        public void SetSpecialShader(Shader shader)
        {
            StructuralTarget.SetSpecialShader(shader);
        }

        // Token: 0x06000F72 RID: 3954 RVA: 0x00015D6E File Offset: 0x00013F6E
        public IEnumerable<Renderer> GetHighlightableRenderers()
        {
            return StructuralTarget.GetHighlightableRenderers();
        }

        // Token: 0x06000F73 RID: 3955 RVA: 0x00015D7B File Offset: 0x00013F7B
        public bool HasHighlightGameTag(GameTagDef gameTag)
        {
            return StructuralTarget.HasHighlightGameTag(gameTag);
        }
    }
}
