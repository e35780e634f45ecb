/*
 * Plays a sound whose event context uses the Projectile parent's actor. Start caches that
 * projectile first, so GenerateContext can use it.
 */
using Base.Audio;
using Base.Eventus;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Eventus.Contexts;

namespace PhoenixPoint.Tactical.Entities.Weapons
{
    public class ProjectileSound : PlaySound
    {
        private Projectile _projectile;

        protected override void Start()
        {
            _projectile = GetComponentInParent<Projectile>();
            base.Start();
        }

        protected override BaseEventContext GenerateContext()
        {
            return new TacActorEventContext(_projectile.TacticalActor, _projectile.TacticalActor, transform);
        }
    }
}
