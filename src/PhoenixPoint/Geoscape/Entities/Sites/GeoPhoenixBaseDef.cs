/*
 * Tuning values for a Phoenix base, edited as a Unity asset. PhoenixBaseStats reads the attack
 * warning hours and the mist repeller decay from it on each update.
 */
using Base.Defs;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities.PhoenixBases;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Sites
{
    [CreateAssetMenu(fileName = "GeoPhoenixBaseDef", menuName = "Defs/Levels/Sites/PhoenixBase")]
    public class GeoPhoenixBaseDef : ObjectDef
    {
        public GeoPhoenixBaseLayoutDef LayoutDef;
        /// <summary>
        /// PhoenixBaseStats turns this into a TimeUnit on each update, then adds every security
        /// station's detection interval to it.
        /// </summary>
        public float BaseAttackWarningTimeHours = 16f;
        public float MinAttackWarningTimeHours = 4f;
        [Tooltip("How much stamina will free soldiers (not workers) heal per dary")]
        public float FreeSoldiersStaminaHeal = 1f;
        [Tooltip("Max range of mist repeller in km")]
        public EarthUnits MaxMistRepellerRange = new EarthUnits(1000);
        [Tooltip("How much to reduce mist repeller range in km per day, when no mist repellers work")]
        public EarthUnits MistRepellerDecay = new EarthUnits(300);

        public float ScrapRefundResourcesPercentage = 0.5f;
    }
}
