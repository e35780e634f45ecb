/*
 * Computes a haven's output from its zones and population. UpdateZonesStats must run to refresh
 * the values: it resets every total, sums the operational zones, adds output derived from
 * population, scales research by the faction modifier, rebuilds the Production pack and then
 * raises OnZoneStatsUpdated. GetTotalHavenOutput adds this haven's own output, scaled by faction
 * modifiers when they exist, to bonuses read from the havens that cover it. Those bonuses come
 * from the other havens' ZoneOutput, so those havens must also be up to date.
 */
using System;
using System.Linq;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Entities.Abilities;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Sites
{
    public class HavenZonesStats
    {
        /// <summary>
        /// Set once in the constructor; zones, population, def and owner faction are all read
        /// through it.
        /// </summary>
        private GeoHaven _haven;

        /// <summary>
        /// Modifiers are fractions added to 1: FoodMod 0.2 plus GlobalMod 0.1 multiplies food by
        /// 1.3.
        /// </summary>
        public struct HavenOutputModifier
        {
            public float FoodMod;
            public float DeploymentMod;
            public float ProductionMod;
            public float ResearchMod;
            public float GlobalMod;
        }

        public struct HavenOnlyOutput
        {
            public int Food;
            public int Deployment;
            public int Production;

            /// <summary>
            /// Adds field by field; a is passed by value, so neither operand changes.
            /// </summary>
            public static HavenOnlyOutput operator +(HavenOnlyOutput a, HavenOnlyOutput b)
            {
                var result = a;
                result.Food += b.Food;
                result.Deployment += b.Deployment;
                result.Production += b.Production;
                return result;
            }

            /// <summary>
            /// Each field is cut toward zero after scaling: Food 7 × 0.5 = 3.5 becomes 3.
            /// </summary>
            public static HavenOnlyOutput operator *(HavenOnlyOutput a, float b) => new HavenOnlyOutput()
            {
                Food = (int)(a.Food * b),
                Deployment = (int)(a.Deployment * b),
                Production = (int)(a.Production * b),
            };

            /// <summary>
            /// Example: Production 10 with ProductionMod 0.25 and GlobalMod 0 gives (int)12.5 = 12.
            /// ResearchMod isn't used here, because research is scaled separately in
            /// UpdateZonesStats.
            /// </summary>
            public static HavenOnlyOutput operator *(HavenOnlyOutput a, HavenOutputModifier b) => new HavenOnlyOutput()
            {
                Food = (int)(a.Food * (1f + b.FoodMod + b.GlobalMod)),
                Deployment = (int)(a.Deployment * (1f + b.DeploymentMod + b.GlobalMod)),
                Production = (int)(a.Production * (1f + b.ProductionMod + b.GlobalMod)),
            };
        }

        public int Research { get; private set; }
        public EarthUnits MistRepellerRange { get; private set; }
        public int SpecialZones { get; private set; }
        public bool HasPower { get; private set; }
        public bool ProvidesAlienBaseVision { get; private set; }
        public bool CanGenerateRecruit { get; private set; }
        public bool CanGenerateEliteRecruit { get; private set; }
        public bool CanRecruit { get; private set; }
        /// <summary>
        /// Starts at 1, and each operational zone adds its own extra, so two zones adding 0.5 each
        /// give 2.
        /// </summary>
        public float RangeMultiplier { get; private set; }
        public float PopulationDrainPart { get; private set; }
        /// <summary>
        /// Recalculated on every read from zone output only, not population output. Havens that
        /// list this one in CoveredByHavens read it as their bonus.
        /// </summary>
        public HavenOnlyOutput ProvidesBonusOutput => ZoneOutput * _haven.HavenDef.BonusHavenStatsMultiplier;

        /// <summary>
        /// The same pack is cleared and refilled, so anyone holding a reference sees the new
        /// values.
        /// </summary>
        public ResourcePack Production { get; private set; } = new ResourcePack();
        public HavenOnlyOutput ZoneOutput;
        public HavenOnlyOutput PopulationOutput;
        /// <summary>
        /// Raised at the end of UpdateZonesStats, after every value and the Production pack are
        /// set.
        /// </summary>
        public event Action<HavenZonesStats> OnZoneStatsUpdated;

        public HavenZonesStats(GeoHaven haven)
        {
            _haven = haven;
        }

        /// <summary>
        /// Totals are reset first, so calling this again does not add to the last result.
        /// </summary>
        public void UpdateZonesStats()
        {
            ZoneOutput = new HavenOnlyOutput();
            Research = 0;
            SpecialZones = 0;
            MistRepellerRange = EarthUnits.Zero;
            RangeMultiplier = 1f;
            PopulationDrainPart = 0f;


            // These flags count only operational zones.
            HasPower = _haven.Zones.Any(z => z.Def.ProvidesPower && z.IsOperational);
            ProvidesAlienBaseVision = _haven.Zones.Any(z => z.Def.ProvidesVision && z.IsOperational);
            CanGenerateRecruit = _haven.Zones.Any(z => z.Def.ProvidesRecruitment && z.IsOperational);
            CanGenerateEliteRecruit = _haven.Zones.Any(z => z.Def.ProvidesEliteRecruitment && z.IsOperational);
            // Unlike the flags above, this one ignores IsOperational: any zone that offers
            // recruitment is enough.
            CanRecruit = _haven.Zones.Any(z => z.Def.ProvidesRecruitment);

            // Food, deployment, production and research are multiplied by ZoneCount. Mist range,
            // range multiplier and drain part are added once per zone entry.
            foreach (var zone in _haven.Zones)
            {
                if (zone.IsOperational)
                {
                    ZoneOutput.Food += zone.Def.ProvidesFood * zone.ZoneCount;
                    ZoneOutput.Deployment += zone.Def.ProvidesDeploymentPoints * zone.ZoneCount;
                    ZoneOutput.Production += zone.Def.ProvidesProduction * zone.ZoneCount;
                    Research += zone.Def.ProvidesResearch * zone.ZoneCount;
                    MistRepellerRange += zone.Def.ProvidesMistRepellerRange;
                    RangeMultiplier += zone.Def.HavenAdditionalRangeMultiplier;
                    PopulationDrainPart += zone.Def.DrainPopulationPart;
                    if (zone.Def.IsSpecialZone)
                    {
                        SpecialZones++;
                    }
                }
            }

            // When the operational zones add no range, the range ends as the negative decay, for
            // example -300 km when the decay is 300.
            if (MistRepellerRange == EarthUnits.Zero)
            {
                MistRepellerRange -= _haven.HavenDef.MistRepellerDecay;
            }

            // Each field is cut to an int: population 250 × 0.02 = 5.
            PopulationOutput = new HavenOnlyOutput()
            {
                Food = (int)(_haven.Population * _haven.HavenDef.PopulationAsFood),
                Deployment = (int)(_haven.Population * _haven.HavenDef.PopulationAsDeployment),
                Production = (int)(_haven.Population * _haven.HavenDef.PopulationAsProduction),
            };

            // Population research is added before the modifier below, so zone research and
            // population research are scaled together.
            var popResearch = (int)(_haven.Population * _haven.HavenDef.PopulationAsResearch);
            Research += popResearch;

            // With no faction modifiers the factor is 1. Research 40 with ResearchMod 0.25 gives
            // 50; RoundToInt rounds exact halves to the even number.
            var researchMod =
                1f + (_haven.Site.Owner.FactionStatModifiers?.HavenOutputModifiers.ResearchMod ?? 0f);
            Research = Mathf.RoundToInt(Research * researchMod);

            // The pack holds only research and production; food and deployment are not in it.
            Production.Clear();
            Production.Add(new ResourceUnit(ResourceType.Research, Research));
            Production.Add(new ResourceUnit(ResourceType.Production, ZoneOutput.Production));
            OnZoneStatsUpdated?.Invoke(this);
        }

        /// <summary>
        /// Returns zeros unless the owner faction's def allows the boost, and also when no haven
        /// covers this one. Otherwise it adds up the current bonus of each covering haven.
        /// </summary>
        public HavenOnlyOutput GetOtherHavensBonuses()
        {
            var bonusOutput = new HavenOnlyOutput();

            if (_haven.Site.Owner.Def.HavensBoostFirendlyHavens)
            {
                foreach (var havenEntry in _haven.CoveredByHavens)
                {
                    var coverHaven = havenEntry.Haven;
                    bonusOutput += coverHaven.ZonesStats.ProvidesBonusOutput;
                }
            }

            return bonusOutput;
        }

        /// <summary>
        /// Faction modifiers scale only this haven's own output; bonuses from other havens are
        /// added unscaled. Food 20 with FoodMod 0.5 gives 30, and a bonus of 4 makes 34.
        /// </summary>
        public HavenOnlyOutput GetTotalHavenOutput()
        {
            if (_haven.Site.Owner.FactionStatModifiers != null)
            {
                return (ZoneOutput + PopulationOutput) * _haven.Site.Owner.FactionStatModifiers.HavenOutputModifiers +
                       GetOtherHavensBonuses();
            }

            return ZoneOutput + PopulationOutput + GetOtherHavensBonuses();
        }

        /// <summary>
        /// Prints own output and bonuses unscaled, so these numbers can differ from
        /// GetTotalHavenOutput. The research shown already includes the faction modifier.
        /// </summary>
        public void PrintStats(IConsole console)
        {
            var selfOutput = ZoneOutput + PopulationOutput;
            var otherOutput = GetOtherHavensBonuses();

            console.WriteLine("Zone Stats:");
            console.WriteLine($"Food: {selfOutput.Food} + {otherOutput.Food}");
            console.WriteLine($"Deployment: {selfOutput.Deployment} + {otherOutput.Deployment}");
            console.WriteLine($"Production: {selfOutput.Production} + {otherOutput.Production}");
            console.WriteLine($"Research: {Research}");
            console.WriteLine($"Mist Repeller Range: {MistRepellerRange}");
            console.WriteLine($"Has Power: {HasPower}");
        }
    }
}
