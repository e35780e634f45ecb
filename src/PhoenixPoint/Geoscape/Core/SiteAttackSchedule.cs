using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Serialization.General;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.Core
{
    /// <summary>
    /// One faction's planned attack on one site. The counter builds up until the faction schedules
    /// the attack; when the scheduled time comes, StartAttackCallback starts the assault.
    /// </summary>
    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeMarked)]
    public class SiteAttackSchedule
    {
        [SerializeMember]
        public GeoSite Site;

        [SerializeMember]
        public GeoFaction Faction;

        [SerializeMember]
        public int Counter;

        [SerializeMember]
        public TimeUnit ScheduledAt;

        [SerializeMember]
        public TimeUnit ScheduledFor;

        [SerializeMember]
        public bool HasAttackScheduled { get; private set; }

        public Action<SiteAttackSchedule> StartAttackCallback;

        private IUpdateable _attackUpdateable;

        public SiteAttackSchedule()
        {
        }

        public SiteAttackSchedule(GeoSite site, GeoFaction faction)
        {
            Site = site;
            Faction = faction;
        }

        /// <summary>
        /// The attackers need the average distance to the site divided by movementKm, in hours, to
        /// arrive; that travel time is kept between minWarningTime and warningTime.
        /// </summary>
        public void ScheduleAttack(IEnumerable<GeoSite> attackers, float movementKm, Timing timing, TimeUnit warningTime, TimeUnit minWarningTime)
        {
            List<GeoSite> attackerSites = attackers.ToList();
            float averageKm = attackerSites.Count == 0 ? 0f : attackerSites.Average(s => GeoMap.Distance(s.WorldPosition, Site.WorldPosition).Value);
            TimeUnit delay = TimeUnit.FromHours(averageKm / movementKm);
            if (delay > warningTime)
            {
                delay = warningTime;
            }
            if (delay < minWarningTime)
            {
                delay = minWarningTime;
            }
            UnscheduleAttack();
            ScheduledAt = timing.Now;
            ScheduledFor = timing.Now + delay;
            HasAttackScheduled = true;
            RescheduleAttack(timing);
        }

        /// <summary>
        /// Starts the wait for an attack that is already scheduled, as after loading a game.
        /// </summary>
        public void RescheduleAttack(Timing timing)
        {
            _attackUpdateable?.Stop();
            _attackUpdateable = timing.Start(OnAttackTime, NextUpdate.Absolute(ScheduledFor));
        }

        public void UnscheduleAttack()
        {
            _attackUpdateable?.Stop();
            _attackUpdateable = null;
            HasAttackScheduled = false;
        }

        private NextUpdate OnAttackTime(Timing timing)
        {
            _attackUpdateable = null;
            HasAttackScheduled = false;
            StartAttackCallback?.Invoke(this);
            return NextUpdate.Never;
        }
    }
}
