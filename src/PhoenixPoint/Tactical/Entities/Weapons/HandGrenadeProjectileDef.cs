/*
 * An empty ProjectileDef subtype, usable as a distinct asset that targets Projectile.
 */
using Base.Defs;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Weapons
{
    [DefTarget(typeof(Projectile))]
    [CreateAssetMenu(fileName = "HandGrenadeProjectileDef", menuName = "Defs/Entities/HandGrenadeProjectile")]
    public class HandGrenadeProjectileDef : ProjectileDef
    {
    }
}
