/*
 * Summarises how an actor died, using its last damage source, last damage type and current damage
 * force at the moment the report is built.
 */
using System.Linq;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using PhoenixPoint.Tactical.Entities.Effects;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities;

public class DeathReport
{
    public TacticalActorBase Actor;
    public TacticalActorBase Killer;
    public bool FromExplosion = false;
    public bool FromRam = false;
    public bool FromFire = false;
    public bool FromFall = false;
    public Vector3 ImpactForce;

    /// <summary>
    /// Fall deaths do not suppress the camera; explosion, ram and fire deaths do.
    /// </summary>
    public bool SuppressCamera => FromExplosion || FromRam || FromFire;

    public DeathReport(TacticalActorBase actor)
    {
        Actor = actor;
        var lastDamage = Actor.LastDamageSource;
        Killer = TacUtil.GetSourceTacticalActorBase(lastDamage);
        // Counts as an explosion when the damage dealer's payload carries the shared blast
        // keyword, or when the source is an ExplosionEffect. With no dealer, the null-conditional
        // chain yields null and only the second test decides.
        FromExplosion = TacUtil.GetSourceOfType<IDamageDealer>(lastDamage)
                        ?.GetDamagePayload()
                        .DamageKeywords.FirstOrDefault(dk => dk.DamageKeywordDef == Actor.SharedData.SharedDamageKeywords.BlastKeyword) != null
                        || TacUtil.GetSourceOfType<ExplosionEffect>(lastDamage) != null;
        // Fire means the last damage type is the fire damage type of the level's voxel matrix
        // data.
        FromFire = Actor.LastDamageType != null && Actor.LastDamageType == Actor.TacticalLevel.VoxelMatrix.VoxelMatrixData.FireDamageTypeDef;
        FromRam = TacUtil.GetSourceOfType<RamAbility>(lastDamage) != null;
        FromFall = TacUtil.GetSourceOfType<FallNoSupportAbility>(lastDamage) != null;
        ImpactForce = Actor.CurrentDamageForce;
    }
}
