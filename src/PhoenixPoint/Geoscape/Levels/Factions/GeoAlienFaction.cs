/*
 * Runs the alien side of the world map: it keeps the lists of working alien bases and of active
 * and inactive mist generators, and uses timers to spawn new bases, activate generators and check
 * for haven attacks. It also tracks SDI and evolution progress, which unlocks evolved body parts.
 * OnLevelStart collects sites from the map and subscribes to their state events; LevelStartNewGame
 * or LevelStartLoadedGame then sets up the starting state and the timers; OnLevelEnd stops the
 * timers and unsubscribes. Site state events keep the base and generator lists current. Base
 * spawns, promotions and destructions change SDI and evolution. RecordExtendedInstanceData and
 * LevelStartLoadedGame move this state to and from saved data.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Base;
using Base.Core;
using Base.Defs;
using Base.Input;
using Base.Rendering.ObjectRendering;
using Base.Serialization.General;
using Base.UI;
using Base.UI.VideoPlayback;
using Base.Utils.GameConsole;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsSharedData;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Levels;
using PhoenixPoint.Common.Levels.ActorDeployment;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Missions;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Events;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Geoscape.Levels.Objectives;
using PhoenixPoint.Geoscape.View.ViewControllers;
using PhoenixPoint.Geoscape.View.ViewModules;
using PhoenixPoint.Geoscape.View.ViewStates;
using PhoenixPoint.Home.View.ViewStates;
using PhoenixPoint.Home.View.ViewModules;
using PhoenixPoint.Home.View.ViewControllers;
using PhoenixPoint.Tactical;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.Weapons;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Levels.Factions
{
    /// <summary>
    /// Geoscape faction for the aliens. Its lists and counters are built from map sites and timers,
    /// so they are only meaningful between OnLevelStart and OnLevelEnd.
    /// </summary>
    public class GeoAlienFaction : GeoFaction
    {
        private GeoMap _map;

        private Timing _timing;

        /// <summary>
        /// Timer handles stay null while their activity is stopped; Start* methods only schedule a
        /// new timer when the handle is null, so calling them twice does not double the schedule.
        /// </summary>
        private IUpdateable _mistGeneratorActivationUpdatable;

        private IUpdateable _baseBuildUpdateable;

        private IUpdateable _havenAttackUpdateable;

        /// <summary>
        /// Static, so the range display toggled from the console is shared by every level and
        /// survives level changes; new and loaded bases copy it into their range indicator.
        /// </summary>
        private static bool _debugShowBaseRanges;

        /// <summary>
        /// Running total of evolution points; each full EvolutionPointMark crossed unlocks one
        /// evolved body part in CheckIfGainedNewEvolvedBodyParts.
        /// </summary>
        private int _evolutionProgress;

        private MistRendererSystem _mistRenderer;

        /// <summary>
        /// Points per evolution step. With 100, going from 250 to 320 crosses one mark (2 to 3), so
        /// one body part is gained.
        /// </summary>
        private const int EvolutionPointMark = 100;

        /// <summary>
        /// Backing value for SDI, kept between 0 and FactionDef.MaxSDI by the setter; new games and
        /// loads write it directly, bypassing clamp and event.
        /// </summary>
        private int _sdi;

        /// <summary>
        /// A generator sits in exactly one of the two generator lists;
        /// MistGenerator_OnActivatedChanged moves it from inactive to active once it reaches
        /// Functioning.
        /// </summary>
        private readonly List<GeoSite> _inactiveMistGenerators = new List<GeoSite>();

        private readonly List<GeoSite> _activeMistGenerators = new List<GeoSite>();

        /// <summary>
        /// Only bases whose site is Functioning; AlienBase_StateChanged adds and removes entries as
        /// site states change.
        /// </summary>
        private readonly List<GeoAlienBase> _bases = new List<GeoAlienBase>();

        /// <summary>
        /// Recorded into save data so a loaded game restores whether alien timers and base
        /// expansion were stopped.
        /// </summary>
        private bool _alienActivityEnabled = true;

        private bool _mistEnabled = true;

        /// <summary>
        /// Standalone alien parts without the evolved tag; these are available from the start.
        /// </summary>
        private List<TacticalItemDef> _startingBodyparts = new List<TacticalItemDef>();

        /// <summary>
        /// Evolved-tagged parts still locked; entries move from here to _evolvedBodyparts as
        /// evolution progresses.
        /// </summary>
        private List<TacticalItemDef> _potentialEvolutionBodyparts = new List<TacticalItemDef>();

        private List<TacticalItemDef> _evolvedBodyparts = new List<TacticalItemDef>();

        /// <summary>
        /// Extra weight per body part used to choose which locked part evolves next; parts with no
        /// entry count as 1 in GetEvolutionPointsOfBodyPart.
        /// </summary>
        private Dictionary<TacticalItemDef, int> _bodyPartEvolutions = new Dictionary<TacticalItemDef, int>();

        /// <summary>
        /// Def cast to the alien def type; null if the assigned def is of another type, which the
        /// many FactionDef reads below do not expect.
        /// </summary>
        public GeoAlienFactionDef FactionDef
        {
            get
            {
                return this.Def as GeoAlienFactionDef;
            }
        }

        public IEnumerable<GeoAlienBase> Bases
        {
            get
            {
                return this._bases;
            }
        }

        public IEnumerable<GeoSite> ActiveGenerators
        {
            get
            {
                return this._activeMistGenerators;
            }
        }

        public IEnumerable<GeoSite> InactiveGenerators
        {
            get
            {
                return this._inactiveMistGenerators;
            }
        }

        public int EvolutionProgress
        {
            get
            {
                return this._evolutionProgress;
            }
        }

        public int MaxSDI
        {
            get
            {
                return this.FactionDef.MaxSDI;
            }
        }

        public int SDI
        {
            get
            {
                return this._sdi;
            }
            // Setter clamps to 0..MaxSDI and raises SDIChanged with the old value, the clamped new
            // value and the requested change.
            set
            {
                // The early exit compares the requested value, not the clamped one, so asking for
                // 110 while already at a max of 100 still raises the event with no real change.
                if (this._sdi == value)
                {
                    return;
                }
                int oldValue = this._sdi;
                // The change is taken from the unclamped request. With SDI 95, max 100 and a
                // request of 110, the event gets (95, 100, 15).
                int modification = value - oldValue;
                this._sdi = Mathf.Clamp(value, 0, this.FactionDef.MaxSDI);
                this.SDIChanged?.Invoke(oldValue, this._sdi, modification);
            }
        }

        /// <summary>
        /// Raised only by the SDI setter; OnSDIChanged is attached here in OnLevelStart to grow
        /// palace ranges.
        /// </summary>
        public event GeoAlienFaction.SDIChangedHandler SDIChanged;

        /// <summary>
        /// Collects working bases and all mist generators from the map and wires their events
        /// before the base faction start runs. FillEvolutionBodyparts must run before a loaded game
        /// removes already-evolved parts from the potential list.
        /// </summary>
        public override void OnLevelStart()
        {
            this._map = this._level.Map;
            this._timing = this._level.Timing;
            this._mistRenderer = this._level.MistRenderComponent;
            // Only Functioning bases are tracked and subscribed; other alien base sites are picked
            // up later when AlienBase_StateChanged sees them become Functioning.
            foreach (GeoAlienBase geoAlienBase in from p in this._map.SitesByType[GeoSiteType.AlienBase]
                                          select p.GetComponent<GeoAlienBase>())
            {
                if (geoAlienBase.Site.State == GeoSiteState.Functioning)
                {
                    this._bases.Add(geoAlienBase);
                    geoAlienBase.Range.RangeIndicatorVisible = GeoAlienFaction._debugShowBaseRanges;
                    geoAlienBase.Site.StateChanged += this.AlienBase_StateChanged;
                    geoAlienBase.ExpansionRangeChanged += this.AlienBase_ExpansionRangeChanged;
                }
            }
            IList<GeoSite> sitesByType = this._map.SitesByType[GeoSiteType.MistGenerator];
            // Both lists are cleared before refilling so a second start on the same faction does
            // not duplicate generators.
            this._activeMistGenerators.Clear();
            this._inactiveMistGenerators.Clear();
            foreach (GeoSite geoSite in sitesByType)
            {
                // Every generator is subscribed, including inactive ones, because the subscription
                // is what moves it into the active list later.
                geoSite.StateChanged += this.MistGenerator_OnActivatedChanged;
                // A generator counts as active only if the site is active and Functioning; any
                // other combination goes to the inactive pool that OnActivateMistGenerator picks
                // from.
                if (geoSite.IsActiveSite && geoSite.State == GeoSiteState.Functioning)
                {
                    this._activeMistGenerators.Add(geoSite);
                }
                else
                {
                    this._inactiveMistGenerators.Add(geoSite);
                }
            }
            this.FillEvolutionBodyparts();
            base.OnLevelStart();
            this.CharacterRemoved += this.OnCharacterDied;
            this.SDIChanged += this.OnSDIChanged;
        }

        /// <summary>
        /// Sets up a fresh campaign: starts the timers, seeds the initial nests and then sets the
        /// starting SDI.
        /// </summary>
        protected override void LevelStartNewGame()
        {
            base.LevelStartNewGame();
            this.StartAlienActivity();
            this.StartMist();
            // Nests are seeded nearest the first Phoenix base when one exists, otherwise at random
            // hidden nest sites.
            GeoPhoenixBase geoPhoenixBase = this._level.PhoenixFaction.Bases.FirstOrDefault<GeoPhoenixBase>();
            // InitialAlienNests is compared through a ulong/long cast, so it is treated as an
            // unsigned count.
            for (int i = 0; (long)i < (long)((ulong)this._level.WorldSetup.InitialAlienNests); i++)
            {
                GeoSite geoSite;
                if (geoPhoenixBase != null)
                {
                    geoSite = this.SpawnNewAlienBaseNearPosition(geoPhoenixBase.Site.WorldPosition);
                }
                else
                {
                    geoSite = this.SpawnNewAlienBase(false);
                }
                // Spawning returns null when no free nest site in mist is left; the loop stops
                // instead of trying the remaining count.
                if (geoSite == null)
                {
                    break;
                }
                // Seeded nests get the world-setup range instead of whatever range their base type
                // gave them.
                geoSite.GetComponent<GeoAlienBase>().Range.Range = this._level.WorldSetup.InitialAlienNestsRange;
            }
            // Assigned directly after spawning, so any SDI added by AlienBaseSpawned during the
            // loop is overwritten and SDIChanged is not raised.
            this._sdi = this.FactionDef.StartingSDI;
        }

        /// <summary>
        /// Restores timers, evolution, SDI and the on/off switches from the saved extended data.
        /// </summary>
        protected override void LevelStartLoadedGame(GeoFactionInstanceData instanceData)
        {
            base.LevelStartLoadedGame(instanceData);
            GeoAlienFaction.ExtendedInstanceData exInstanceData = this.InstanceData?.ExtendedInstanceData as GeoAlienFaction.ExtendedInstanceData;
            // A saved Never means the timer was stopped, so it is not restarted here;
            // StartAlienActivity or StartMist below may still schedule a fresh one.
            if (exInstanceData.NextBaseBuildUpdate != NextUpdate.Never)
            {
                this._baseBuildUpdateable = this._timing.Start(new TimingScheduler.UpdateCallback(this.OnBuildAlienBase), exInstanceData.NextBaseBuildUpdate, null);
            }
            if (exInstanceData.NextMistGeneratorActivationUpdate != NextUpdate.Never)
            {
                this._mistGeneratorActivationUpdatable = this._timing.Start(new TimingScheduler.UpdateCallback(this.OnActivateMistGenerator), exInstanceData.NextMistGeneratorActivationUpdate, null);
            }
            // Evolved parts are copied back and also removed from the potential list
            // FillEvolutionBodyparts filled, so they cannot be picked a second time.
            this._evolutionProgress = exInstanceData.EvolutionProgress;
            this._evolvedBodyparts.Clear();
            this._evolvedBodyparts.AddRange(exInstanceData.EvolvedBodyparts);
            this._potentialEvolutionBodyparts.RemoveAll(delegate (TacticalItemDef part)
            {
                return exInstanceData.EvolvedBodyparts.Contains(part);
            });
            if (exInstanceData.BodyPartEvolutionHistory.Count > 0)
            {
                // The history and points lists are parallel lists written by
                // RecordExtendedInstanceData; index j of one pairs with index j of the other.
                // Dictionary.Add throws if a key is already present.
                for (int j = 0; j < exInstanceData.BodyPartEvolutionHistory.Count; j++)
                {
                    TacticalItemDef key = exInstanceData.BodyPartEvolutionHistory[j];
                    int value = exInstanceData.BodyPartEvolutionPoints[j];
                    this._bodyPartEvolutions.Add(key, value);
                }
            }
            // Set directly, so no clamp and no SDIChanged, and palace ranges are not grown again
            // on load.
            this._sdi = exInstanceData.SDI;
            // The haven attack timer is not read from the save; StartAlienActivity creates it with
            // a fresh interval because the handle is still null. StopAlienActivity, in turn, stops
            // a base build timer restored above.
            if (exInstanceData.AlienActivityEnabled)
            {
                this.StartAlienActivity();
            }
            else
            {
                this.StopAlienActivity();
            }
            if (exInstanceData.MistEnabled)
            {
                this.StartMist();
                return;
            }
            this.StopMist();
        }

        /// <summary>
        /// Stops all three timers and removes every subscription made in OnLevelStart or later
        /// spawns, then clears the lists so no old site keeps calling back into this faction.
        /// </summary>
        public override void OnLevelEnd()
        {
            IUpdateable baseBuildUpdateable = this._baseBuildUpdateable;
            if (baseBuildUpdateable != null)
            {
                baseBuildUpdateable.Stop(null);
            }
            this._baseBuildUpdateable = null;
            IUpdateable havenAttackUpdateable = this._havenAttackUpdateable;
            if (havenAttackUpdateable != null)
            {
                havenAttackUpdateable.Stop(null);
            }
            this._havenAttackUpdateable = null;
            IUpdateable mistGeneratorActivationUpdatable = this._mistGeneratorActivationUpdatable;
            if (mistGeneratorActivationUpdatable != null)
            {
                mistGeneratorActivationUpdatable.Stop(null);
            }
            this._mistGeneratorActivationUpdatable = null;
            foreach (GeoAlienBase geoAlienBase in this._bases)
            {
                geoAlienBase.Site.StateChanged -= this.AlienBase_StateChanged;
                geoAlienBase.ExpansionRangeChanged -= this.AlienBase_ExpansionRangeChanged;
            }
            this._bases.Clear();
            // Generators are unsubscribed from both lists because every generator was subscribed
            // in OnLevelStart whatever its state.
            foreach (GeoSite geoSite in this._activeMistGenerators)
            {
                geoSite.StateChanged -= this.MistGenerator_OnActivatedChanged;
            }
            foreach (GeoSite mistGenerator in this._inactiveMistGenerators)
            {
                mistGenerator.StateChanged -= this.MistGenerator_OnActivatedChanged;
            }
            this._activeMistGenerators.Clear();
            this._inactiveMistGenerators.Clear();
            this.CharacterRemoved -= this.OnCharacterDied;
            this.SDIChanged -= this.OnSDIChanged;
            base.OnLevelEnd();
        }

        /// <summary>
        /// Handler for characters removed from this faction: if the container was an alien base
        /// site, that base is downgraded. Removals from other containers are ignored.
        /// </summary>
        private void OnCharacterDied(GeoFaction controller, GeoCharacter character, IGeoCharacterContainer container)
        {
            GeoAlienBase alienBase = (container as GeoSite)?.GetComponent<GeoAlienBase>();
            if (alienBase != null)
            {
                alienBase.DowngradeBase();
            }
        }

        /// <summary>
        /// Only increases move palace ranges; a drop in SDI leaves ranges unchanged. With a change
        /// of 5 and PalaceRangePerSDI of 2, each palace gains 10 units of range.
        /// </summary>
        private void OnSDIChanged(int oldValue, int newValue, int modification)
        {
            if (modification > 0)
            {
                EarthUnits rangeGain = (float)modification * this.FactionDef.PalaceRangePerSDI;
                // A palace is a base whose current type is the PalaceType of its own base def.
                foreach (GeoAlienBase geoAlienBase in from b in this.Bases
                                              where b.AlienBaseTypeDef == b.AlienBaseDef.PalaceType
                                              select b)
                {
                    geoAlienBase.Range.Range += rangeGain;
                }
            }
        }

        /// <summary>
        /// Stops generator activation and hides mist rendering; already active generators stay in
        /// the active list.
        /// </summary>
        public void StopMist()
        {
            IUpdateable mistGeneratorActivationUpdatable = this._mistGeneratorActivationUpdatable;
            if (mistGeneratorActivationUpdatable != null)
            {
                mistGeneratorActivationUpdatable.Stop(null);
            }
            this._mistGeneratorActivationUpdatable = null;
            this._mistRenderer.IsWorking = false;
            this._mistEnabled = false;
        }

        /// <summary>
        /// Schedules the next activation only if none is pending, so a resume after StopMist draws
        /// a new random interval.
        /// </summary>
        public void StartMist()
        {
            if (this._mistGeneratorActivationUpdatable == null)
            {
                TimeUnit mistGeneratorActivationTime = this.GetMistGeneratorActivationTime();
                this._mistGeneratorActivationUpdatable = this._timing.Start(new TimingScheduler.UpdateCallback(this.OnActivateMistGenerator), NextUpdate.After(mistGeneratorActivationTime), null);
            }
            this._mistRenderer.IsWorking = true;
            this._mistEnabled = true;
        }

        /// <summary>
        /// Halts base building, haven attack checks and the expansion of each tracked base; phoenix
        /// base attack counting in UpdateFaction is also skipped while the flag is false.
        /// </summary>
        public void StopAlienActivity()
        {
            IUpdateable baseBuildUpdateable = this._baseBuildUpdateable;
            if (baseBuildUpdateable != null)
            {
                baseBuildUpdateable.Stop(null);
            }
            this._baseBuildUpdateable = null;
            IUpdateable havenAttackUpdateable = this._havenAttackUpdateable;
            if (havenAttackUpdateable != null)
            {
                havenAttackUpdateable.Stop(null);
            }
            this._havenAttackUpdateable = null;
            foreach (GeoAlienBase geoAlienBase in this._bases)
            {
                geoAlienBase.StopExpansion();
            }
            this._alienActivityEnabled = false;
        }

        /// <summary>
        /// Counterpart of StopAlienActivity; timers already running are kept, missing ones get a
        /// fresh random delay.
        /// </summary>
        public void StartAlienActivity()
        {
            if (this._baseBuildUpdateable == null)
            {
                TimeUnit nextBaseInterval = this.GetNextBaseInterval();
                this._baseBuildUpdateable = this._timing.Start(new TimingScheduler.UpdateCallback(this.OnBuildAlienBase), NextUpdate.After(nextBaseInterval), null);
            }
            if (this._havenAttackUpdateable == null)
            {
                TimeUnit nextHavenAttackCheck = this.GetNextHavenAttackCheck();
                this._havenAttackUpdateable = this._timing.Start(new TimingScheduler.UpdateCallback(this.CheckForHavenAttack), NextUpdate.After(nextHavenAttackCheck), null);
            }
            // Only currently tracked Functioning bases resume expansion.
            foreach (GeoAlienBase geoAlienBase in this._bases)
            {
                geoAlienBase.StartExpansion();
            }
            this._alienActivityEnabled = true;
        }

        /// <summary>
        /// Timer callback that activates one random inactive generator and schedules the next.
        /// Returning Never once the pool is empty ends the repeat, though the handle stays set.
        /// </summary>
        private NextUpdate OnActivateMistGenerator(Timing timing)
        {
            if (this._inactiveMistGenerators.Count == 0)
            {
                return NextUpdate.Never;
            }
            int index = UnityEngine.Random.Range(0, this._inactiveMistGenerators.Count);
            GeoSite geoSite = this._inactiveMistGenerators[index];
            // This method does not move the site between lists; that happens only in
            // MistGenerator_OnActivatedChanged when the site reports Functioning.
            geoSite.Owner = this;
            geoSite.RevealSite(this);
            geoSite.ActivateSite();
            return NextUpdate.After(this.GetMistGeneratorActivationTime());
        }

        /// <summary>
        /// Moves a generator to the active list on Functioning; other state changes leave both
        /// lists as they are.
        /// </summary>
        private void MistGenerator_OnActivatedChanged(GeoSite mistGenerator)
        {
            if (mistGenerator.State == GeoSiteState.Functioning)
            {
                this._inactiveMistGenerators.Remove(mistGenerator);
                this._activeMistGenerators.Add(mistGenerator);
            }
        }

        /// <summary>
        /// The def range is in hours and converted to minutes, so a roll of 1.5 gives 90 minutes.
        /// </summary>
        private TimeUnit GetMistGeneratorActivationTime()
        {
            return TimeUnit.FromMinutes(this.FactionDef.NewMistGeneratorIntervalHours.RandomValue() * 60f);
        }

        /// <summary>
        /// Checks run cheapest first: the site must be Functioning, not neutral-owned, without an
        /// active mission and, for havens, without attack immunity left; it must then be in range
        /// of a base that can attack.
        /// </summary>
        public bool CanSiteBeAttacked(GeoSite site)
        {
            if (site.State != GeoSiteState.Functioning)
            {
                return false;
            }
            if (site.Owner.IsNeutralFaction)
            {
                return false;
            }
            if (site.HasActiveMission)
            {
                return false;
            }
            GeoHaven haven = site.GetComponent<GeoHaven>();
            if (haven != null && haven.AlienAttackImmunityCounter > 0)
            {
                return false;
            }
            return this._bases.Any((GeoAlienBase b) => b.CanAttackSites && b.SitesInRange.Contains(site));
        }

        /// <summary>
        /// Builds a haven defense mission. Deployment is the def base value, plus a per-day term
        /// and each nearby base's contribution, floored at 0.
        /// </summary>
        public void AttackHaven(AlienHavenTarget havenTarget)
        {
            HavenOffenseDataDef havenOffsenseData = this.FactionDef.HavenOffsenseData;
            int baseDeployment = havenOffsenseData.BaseDeployment;
            // TotalDays is cast to int before multiplying. With base 100, a multiplier of 2 and
            // 10.7 days elapsed: 100 + 10 × 2 = 120 before base contributions.
            baseDeployment += (int)this._level.ElaspedTime.TimeSpan.TotalDays * havenOffsenseData.DayMultiplierDeployment;
            GeoSite[] sites = (from b in havenTarget.NearbyBases
                               select b.Site).ToArray<GeoSite>();
            foreach (GeoAlienBase geoAlienBase in havenTarget.NearbyBases)
            {
                baseDeployment += (int)geoAlienBase.AlienBaseDeployment;
            }
            // Rounding an int leaves it unchanged; Math.Max turns a negative sum into 0.
            baseDeployment = Math.Max(Mathf.RoundToInt((float)baseDeployment), 0);
            // Reinforcement share and turn count are rolled once per attack from the def ranges.
            HavenAttacker attacker = new HavenAttacker(this, new HavenAttackerDeployment
            {
                Deployment = baseDeployment,
                ReinforcementDeploymentPart = havenOffsenseData.ReinforcementsDeploymentPart.RandomValue(),
                ReinforcementTurns = havenOffsenseData.ReinforcementsTurns.RandomValue()
            }, sites);
            havenTarget.Haven.CreateHavenDefenseMission(attacker, null);
        }

        /// <summary>
        /// Attack using every base that can attack and has the haven in range; returns false
        /// without an attack when there is none. CanSiteBeAttacked is not checked here.
        /// </summary>
        public bool AttackHaven(GeoSite haven)
        {
            AlienHavenTarget alienHavenTarget = new AlienHavenTarget(haven);
            alienHavenTarget.NearbyBases.AddRange(from b in this._bases
                                                  where b.CanAttackSites && b.SitesInRange.Contains(haven)
                                                  select b);
            if (alienHavenTarget.NearbyBases.Count == 0)
            {
                return false;
            }
            this.AttackHaven(alienHavenTarget);
            return true;
        }

        /// <summary>
        /// Timer callback: tries one spawn, which may find no site, and reschedules regardless with
        /// a new random interval.
        /// </summary>
        private NextUpdate OnBuildAlienBase(Timing time)
        {
            this.SpawnNewAlienBase(false);
            return NextUpdate.After(this.GetNextBaseInterval());
        }

        /// <summary>
        /// Picks a random site that is active, unclaimed (state None), of alien base type and in
        /// mist. Returns null when no such site exists. The parameter is not read.
        /// </summary>
        public GeoSite SpawnNewAlienBase(bool simulatingWorld = false)
        {
            List<GeoSite> hiddenNestSites = (from site in this._map.ActiveSites
                                  where site.State == GeoSiteState.None && site.Type == GeoSiteType.AlienBase && this._map.IsInMist(site)
                                  select site).ToList<GeoSite>();
            if (hiddenNestSites.Count > 0)
            {
                int index = UnityEngine.Random.Range(0, hiddenNestSites.Count);
                GeoSite nestSite = hiddenNestSites[index];
                this.SpawnNewAlienBase(nestSite);
                return nestSite;
            }
            return null;
        }

        /// <summary>
        /// Same candidate filter as the random spawn, but takes the candidate closest to the given
        /// position; returns null without spawning if none qualify.
        /// </summary>
        public GeoSite SpawnNewAlienBaseNearPosition(Vector3 position)
        {
            GeoSite geoSite = (from site in this._map.ActiveSites
                               where site.State == GeoSiteState.None && site.Type == GeoSiteType.AlienBase && this._map.IsInMist(site)
                               orderby GeoMap.Distance(site.WorldPosition, position)
                               select site).FirstOrDefault<GeoSite>();
            if (geoSite != null)
            {
                this.SpawnNewAlienBase(geoSite);
            }
            return geoSite;
        }

        /// <summary>
        /// Turns an unclaimed alien base site into a working base of this faction. It throws if the
        /// site is of another type or already has a state.
        /// </summary>
        public void SpawnNewAlienBase(GeoSite site)
        {
            if (site.Type != GeoSiteType.AlienBase)
            {
                throw new Exception(string.Format("Tried to spawn alien base on site type {0}!", site.Type));
            }
            if (site.State != GeoSiteState.None)
            {
                throw new Exception(string.Format("Tried to spawn alien base on base with state {0}!", site.State));
            }
            bool worldSetupRunning = this._level.WorldSetupRunning;
            GeoAlienBase alienBase = site.GetComponent<GeoAlienBase>();
            GeoAlienBaseTypeDef baseType = alienBase.AlienBaseDef.InitialBaseType;
            // Picks the last type in BaseTypes whose MinEvolutionForInstantSpawn is reached, in
            // list order, falling back to InitialBaseType when none is. With progress 250 and
            // thresholds 0, 200, 400, the second type is used.
            foreach (GeoAlienBaseTypeDef candidateType in alienBase.AlienBaseDef.BaseTypes)
            {
                if (this.EvolutionProgress >= candidateType.MinEvolutionForInstantSpawn)
                {
                    baseType = candidateType;
                }
            }
            alienBase.Site.Owner = this;
            alienBase.Site.RevealSite(this);
            // During world setup no handlers are attached and SDI is not raised. OnLevelStart
            // subscribes bases that are already Functioning.
            if (!worldSetupRunning)
            {
                alienBase.Site.StateChanged += this.AlienBase_StateChanged;
                alienBase.ExpansionRangeChanged += this.AlienBase_ExpansionRangeChanged;
            }
            alienBase.SetInitialBaseType(baseType, true);
            alienBase.Site.ActivateSite();
            alienBase.Range.RangeIndicatorVisible = GeoAlienFaction._debugShowBaseRanges;
            if (!worldSetupRunning)
            {
                this.AlienBaseSpawned(alienBase);
            }
        }

        /// <summary>
        /// Hourly timer callback. Each base able to attack counts down; at zero it attacks one
        /// haven in range and then resets its counter.
        /// </summary>
        private NextUpdate CheckForHavenAttack(Timing time)
        {
            // Tracks havens already hit in this pass so two bases reaching zero together do not
            // attack the same haven.
            List<GeoSite> attackedHavens = new List<GeoSite>(this._bases.Count);
            foreach (GeoAlienBase geoAlienBase in from b in this._bases
                                                  where b.CanAttackSites
                                                  select b)
            {
                geoAlienBase.DecreaseHavenCounter(1);
                if (geoAlienBase.HavenAttackCounter == 0)
                {
                    IEnumerable<GeoSite> attackableHavens = this.FilterAttackableHavens(geoAlienBase.SitesInRange).Except(attackedHavens);
                    bool attacked = false;
                    if (attackableHavens.Any<GeoSite>())
                    {
                        // Havens in mist and out of mist are weighted by separate def weights. If
                        // in-mist weight is 3 and out-of-mist is 1, a haven in mist is three times
                        // as likely to be picked.
                        GeoSite targetHaven = UnityUtil.WeightedRandomElement<GeoSite>(attackableHavens.ToList<GeoSite>(), (GeoSite t) => this._map.IsInMist(t) ? this.FactionDef.HavenInMistWeight : this.FactionDef.HavenNotInMistWeight);
                        attackedHavens.Add(targetHaven);
                        AlienHavenTarget alienHavenTarget = new AlienHavenTarget(targetHaven);
                        alienHavenTarget.NearbyBases.Add(geoAlienBase);
                        alienHavenTarget.Weight = geoAlienBase.AlienBaseTypeDef.HavenAttackWeight;
                        this.AttackHaven(alienHavenTarget);
                        attacked = true;
                    }
                    // The reset is told whether this base found nothing to attack.
                    geoAlienBase.ResetHavenAttackCounter(!attacked);
                }
            }
            return NextUpdate.After(this.GetNextHavenAttackCheck());
        }

        /// <summary>
        /// Per-update alien growth, all skipped while activity is stopped: phoenix base attack
        /// counting, evolution progress and the per-difficulty SDI gain through the clamping
        /// setter.
        /// </summary>
        protected override void UpdateFaction()
        {
            if (this._alienActivityEnabled)
            {
                this.PhoenixBaseAttackCheck();
                this.ProgressEvolution();
                this.SDI += this.FactionDef.GetSDIPerDay_PerDifficulty(this._level);
            }
        }

        /// <summary>
        /// Evolution stops gaining daily points once no locked body part remains.
        /// </summary>
        private void ProgressEvolution()
        {
            if (this._potentialEvolutionBodyparts.Count == 0)
            {
                return;
            }
            this.AddEvolutionProgress(this.FactionDef.EvolutionPerDay, true);
        }

        /// <summary>
        /// Unlocks one part per EvolutionPointMark boundary crossed since prevEvolutionProgress.
        /// From 180 to 420 the loop runs 4 − 1 = 3 times; a decrease gives a negative count and no
        /// iterations.
        /// </summary>
        private void CheckIfGainedNewEvolvedBodyParts(int prevEvolutionProgress)
        {
            for (int i = 0; i < this._evolutionProgress / GeoAlienFaction.EvolutionPointMark - prevEvolutionProgress / GeoAlienFaction.EvolutionPointMark; i++)
            {
                // Picks the locked part with the most evolution points; OrderByDescending is
                // stable, so ties go to the earliest part in the list.
                TacticalItemDef tacticalItemDef = (from w in this._potentialEvolutionBodyparts
                                                  orderby this.GetEvolutionPointsOfBodyPart(w) descending
                                                  select w).FirstOrDefault<TacticalItemDef>();
                // Null only when the pool ran out part way through a multi-mark jump; the
                // remaining iterations then do nothing.
                if (tacticalItemDef != null)
                {
                    this.AddEvolvedBodypart(tacticalItemDef);
                }
            }
        }

        /// <summary>
        /// Adds points and, if asked, unlocks parts for each mark crossed, passing the total as it
        /// was before this call.
        /// </summary>
        public void AddEvolutionProgress(int progress, bool updateEvolution = true)
        {
            this._evolutionProgress += progress;
            if (updateEvolution)
            {
                this.CheckIfGainedNewEvolvedBodyParts(this._evolutionProgress - progress);
            }
        }

        /// <summary>
        /// Moves a part from the locked pool to the evolved pool; it is not checked for membership
        /// or duplicates.
        /// </summary>
        private void AddEvolvedBodypart(TacticalItemDef itemDef)
        {
            this._evolvedBodyparts.Add(itemDef);
            this._potentialEvolutionBodyparts.Remove(itemDef);
            Debug.Log("Aliens gained new evolution '" + itemDef.name + "'");
        }

        /// <summary>
        /// Builds body part pools from every TacticalItemDef tagged standalone and with this
        /// faction's race tag: untagged ones start available, evolved-tagged ones become potential
        /// evolutions.
        /// </summary>
        private void FillEvolutionBodyparts()
        {
            this._startingBodyparts.Clear();
            SharedGameTagsDataDef sharedGameTags = GameUtl.GameComponent<SharedData>().SharedGameTags;
            GameTagDef standaloneTag = sharedGameTags.StandaloneTag;
            RaceTagDef alienTag = this.FactionDef.RaceTagDef;
            ItemTypeTagDef evolutionTag = sharedGameTags.EvolvedBodypartTag;
            IEnumerable<TacticalItemDef> alienBodyparts = from p in GameUtl.GameComponent<DefRepository>().GetAllDefs<TacticalItemDef>()
                                                      where p.Tags.Contains(standaloneTag) && p.Tags.Contains(alienTag)
                                                      select p;
            this._startingBodyparts.AddRange(from p in alienBodyparts
                                             where !p.Tags.Contains(evolutionTag)
                                             select p);
            this._potentialEvolutionBodyparts.AddRange(from p in alienBodyparts
                                                       where p.Tags.Contains(evolutionTag)
                                                       select p);
        }

        /// <summary>
        /// Parts the aliens may use now: starting parts followed by evolved ones.
        /// </summary>
        public IEnumerable<TacticalItemDef> GetAvailableBodyparts()
        {
            return this._startingBodyparts.Concat(this._evolvedBodyparts);
        }

        /// <summary>
        /// Accumulates weight for choosing the next evolution; a missing entry starts from 0, not
        /// from the default of 1 that GetEvolutionPointsOfBodyPart reports.
        /// </summary>
        public void AddEvolutionPointsToBodyPart(TacticalItemDef bodyPart, int evolutionPoints)
        {
            if (!this._bodyPartEvolutions.ContainsKey(bodyPart))
            {
                this._bodyPartEvolutions[bodyPart] = 0;
            }
            this._bodyPartEvolutions[bodyPart] += evolutionPoints;
        }

        /// <summary>
        /// TryGetValue writes 0 when the part is missing, so missing and zero entries both return
        /// 1; negative values are returned as stored.
        /// </summary>
        public int GetEvolutionPointsOfBodyPart(TacticalItemDef bodyPart)
        {
            int evolutionPoints = 1;
            this._bodyPartEvolutions.TryGetValue(bodyPart, out evolutionPoints);
            if (evolutionPoints != 0)
            {
                return evolutionPoints;
            }
            return 1;
        }

        /// <summary>
        /// Raises each idle attack schedule's counter for Phoenix bases the aliens have inspected,
        /// by the per-day value of every base in range. It tries an attack once the counter reaches
        /// the def threshold.
        /// </summary>
        private void PhoenixBaseAttackCheck()
        {
            using (IEnumerator<SiteAttackSchedule> enumerator = this.PhoenixBaseAttackSchedule.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    SiteAttackSchedule siteAttackSchedule = enumerator.Current;
                    if (!siteAttackSchedule.HasAttackScheduled)
                    {
                        GeoSite site = siteAttackSchedule.Site;
                        if (site.State == GeoSiteState.Functioning && site.GetInspected(this))
                        {
                            foreach (GeoAlienBase geoAlienBase in this.Bases)
                            {
                                if (geoAlienBase.SitesInRange.Contains(site))
                                {
                                    // Counters stack per base. Two bases in range with 3 each add
                                    // 6 per update.
                                    siteAttackSchedule.Counter += geoAlienBase.AlienBaseTypeDef.PhoenixBaseAttackCounterPerDay;
                                }
                            }
                            if (siteAttackSchedule.Counter >= this.FactionDef.PhoenixBaseAttackMissionCounter && !siteAttackSchedule.Site.HasActiveMission)
                            {
                                this.AttackPhoenixBase(site);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Schedules an assault on a Phoenix base from every base that can attack and has it in
        /// range. Only one attack across all schedules may be pending at a time.
        /// </summary>
        public void AttackPhoenixBase(GeoSite pxBase)
        {
            SiteAttackSchedule siteAttackSchedule = this.PhoenixBaseAttackSchedule.FirstOrDefault((SiteAttackSchedule t) => t.Site == pxBase);
            if (siteAttackSchedule == null)
            {
                // Only sites present in PhoenixBaseAttackSchedule can be attacked; anything else
                // is logged and ignored.
                Debug.LogError(string.Format("Invalid site {0} for {1} to attack!", pxBase, this));
                return;
            }
            if (siteAttackSchedule.HasAttackScheduled || siteAttackSchedule.Site.ActiveMission != null)
            {
                return;
            }
            if (this.PhoenixBaseAttackSchedule.Any((SiteAttackSchedule t) => t.HasAttackScheduled))
            {
                return;
            }
            if (siteAttackSchedule.Site.HasActiveMission)
            {
                return;
            }
            List<GeoSite> attackerSites = (from b in (from b in this.Bases
                                       where b.CanAttackSites && b.SitesInRange.Contains(pxBase)
                                       select b).Select((GeoAlienBase b) => b.Site)
                                  select b).ToList<GeoSite>();
            // The counter is reset before checking attackers, so a base with no attacker in range
            // still has to build the counter up again.
            siteAttackSchedule.Counter = 0;
            if (attackerSites.Count == 0)
            {
                return;
            }
            TimeUnit baseAttackWarningTime = pxBase.GetComponent<GeoPhoenixBase>().Stats.BaseAttackWarningTime;
            TimeUnit minAttackWarningTime = pxBase.GetComponent<GeoPhoenixBase>().Stats.MinAttackWarningTime;
            siteAttackSchedule.ScheduleAttack(attackerSites, this.FactionDef.PhoenixBaseAttackerMovementKm, this._timing, baseAttackWarningTime, minAttackWarningTime);
            this.ScheduleSiteAttack(siteAttackSchedule);
            // Other targets' counters are scaled so they do not all trigger right after this one.
            // With a scale of 0.5, a counter of 8 becomes 4.
            foreach (SiteAttackSchedule otherSchedule in this.PhoenixBaseAttackSchedule)
            {
                if (otherSchedule != siteAttackSchedule)
                {
                    otherSchedule.Counter = Mathf.RoundToInt((float)otherSchedule.Counter * this.FactionDef.PhoenixBaseAttackOtherTargetsScale);
                }
            }
        }

        /// <summary>
        /// Keeps havens that pass CanSiteBeAttacked and have at least one zone.
        /// </summary>
        private IEnumerable<GeoSite> FilterAttackableHavens(IEnumerable<GeoSite> sites)
        {
            return from site in sites
                   where site.Type == GeoSiteType.Haven && this.CanSiteBeAttacked(site) && site.GetComponent<GeoHaven>().Zones.Count<GeoHavenZone>() > 0
                   select site;
        }

        /// <summary>
        /// Random delay in hours between new base spawns, taken from the def range.
        /// </summary>
        private TimeUnit GetNextBaseInterval()
        {
            return TimeUnit.FromHours(this.FactionDef.NewBaseIntervalHours.RandomValue());
        }

        /// <summary>
        /// Time to the next full hour after now. At 14:20 this is 15:20 truncated to 15:00, giving
        /// 40 minutes; at exactly 14:00 it gives 60 minutes.
        /// </summary>
        private TimeUnit GetNextHavenAttackCheck()
        {
            DateTime currentTime = this._level.Timing.Now.DateTime;
            DateTime nextFullHour = currentTime.AddHours(1.0);
            nextFullHour = new DateTime(nextFullHour.Year, nextFullHour.Month, nextFullHour.Day, nextFullHour.Hour, 0, 0, 0);
            return TimeUnit.FromMinutes((float)(nextFullHour - currentTime).TotalMinutes);
        }

        /// <summary>
        /// Creates the Phoenix base defense mission once an attack comes due. Every base in range
        /// adds its type's deployment, here without the CanAttackSites filter used when scheduling.
        /// </summary>
        protected override void StartPhoenixBaseAssault(SiteAttackSchedule target)
        {
            GeoSite pxBase = target.Site;
            IEnumerable<GeoAlienBase> nearbyBases = from p in this.Bases
                                                   where p.SitesInRange.Contains(pxBase)
                                                   select p;
            // If no base is in range when the assault starts, no mission is created.
            if (!nearbyBases.Any<GeoAlienBase>())
            {
                return;
            }
            int deployment = nearbyBases.Sum((GeoAlienBase b) => b.AlienBaseTypeDef.PhoenixBaseAttackDeployment);
            deployment += this.FactionDef.PhoenixBaseAttackerStartingDeployment;
            TimeUnit elapsedTime = this._timing.Now - this._timing.StartTime;
            // Elapsed days are multiplied before truncation. 20.7 days at 1.5 per day adds 31.
            deployment += (int)(elapsedTime.TimeSpan.TotalDays * this.FactionDef.PhoenixBaseAttackerDeploymentPerDay);
            pxBase.CreatePhoenixBaseDefenseMission(new PhoenixBaseAttacker(this, deployment, from s in nearbyBases
                                                                                       select s.Site));
        }

        /// <summary>
        /// Keeps _bases matching Functioning sites. Leaving Functioning removes the base and its
        /// state subscription, and destruction also applies SDI and evolution effects.
        /// </summary>
        private void AlienBase_StateChanged(GeoSite site)
        {
            if (site.State == GeoSiteState.Functioning)
            {
                this._bases.Add(site.GetComponent<GeoAlienBase>());
            }
            else
            {
                this._bases.Remove(site.GetComponent<GeoAlienBase>());
                site.StateChanged -= this.AlienBase_StateChanged;
            }
            if (site.State == GeoSiteState.Destroyed)
            {
                this.AlienBaseDestroyed(site.GetComponent<GeoAlienBase>());
            }
        }

        /// <summary>
        /// On range change, counts Functioning neighbours of the same type whose own range reaches
        /// this base. Once the count including this base meets RequiredOverlappingForPromotion, one
        /// of them is promoted and the others given as partners.
        /// </summary>
        private void AlienBase_ExpansionRangeChanged(GeoAlienBase alienBase)
        {
            GeoAlienBaseTypeDef alienBaseTypeDef = alienBase.AlienBaseTypeDef;
            if (alienBase.Site.State != GeoSiteState.Functioning || !alienBase.CanBePromoted)
            {
                return;
            }
            List<GeoAlienBase> overlappingBases = new List<GeoAlienBase>();
            using (IEnumerator<GeoSite> enumerator = alienBase.SitesInRange.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    GeoAlienBase neighbourBase = enumerator.Current.GetComponent<GeoAlienBase>();
                    // A neighbour overlaps only if it is a working alien base of exactly the same
                    // type.
                    if (!(neighbourBase == null) && neighbourBase.Site.State == GeoSiteState.Functioning && !(neighbourBase.AlienBaseTypeDef != alienBaseTypeDef))
                    {
                        EarthUnits distance = GeoMap.Distance(alienBase.Site, neighbourBase.Site);
                        // Overlap is one-way: the neighbour's range must exceed the distance, not
                        // this base's.
                        if (neighbourBase.Range.Range > distance)
                        {
                            overlappingBases.Add(neighbourBase);
                        }
                    }
                }
            }
            overlappingBases.Add(alienBase);
            if ((long)overlappingBases.Count >= (long)((ulong)alienBaseTypeDef.RequiredOverlappingForPromotion))
            {
                // With a requirement of 3, two partners are drawn at random and removed, and the
                // promoted base is drawn from the rest, so it need not be the base whose range
                // changed.
                int partnerCount = (int)alienBaseTypeDef.RequiredOverlappingForPromotion - 1;
                GeoAlienBase[] promotionPartners = new GeoAlienBase[partnerCount];
                for (int j = 0; j < partnerCount; j++)
                {
                    GeoAlienBase partner = overlappingBases.GetRandomElement(null);
                    promotionPartners[j] = partner;
                    overlappingBases.Remove(partner);
                }
                GeoAlienBase promotedBase = overlappingBases.GetRandomElement(null);
                promotedBase.PromoteBase(promotionPartners, null);
                this.AlienBaseSpawned(promotedBase);
            }
        }

        /// <summary>
        /// Applies spawn SDI scaled by difficulty, rounded down. 10 with a difficulty value of 0.25
        /// gives 12.
        /// </summary>
        private void AlienBaseSpawned(GeoAlienBase alienBase)
        {
            this.SDI += (int)Mathf.FloorToInt((float)alienBase.AlienBaseTypeDef.SDIWhenSpawned * (1f + alienBase.Site.GeoLevel.CurrentDifficultyLevel.SDIWhenSpawnedValue));
            Debug.Log(string.Format("Spawned alien base {0} at {1}", alienBase.AlienBaseTypeDef, alienBase.Site.name));
        }

        /// <summary>
        /// Applies destruction SDI, which the def may make negative, and adds the base type's
        /// evolution points, possibly unlocking parts. Analytics is only notified when the client
        /// is enabled.
        /// </summary>
        private void AlienBaseDestroyed(GeoAlienBase alienBase)
        {
            this.SDI += (int)Mathf.FloorToInt((float)alienBase.AlienBaseTypeDef.SDIWhenDestroyed * (1f + alienBase.Site.GeoLevel.CurrentDifficultyLevel.SDIWhenDestroyedValue));
            int evolutionPerDestroyedBase = alienBase.AlienBaseTypeDef.EvolutionPerDestroyedBase;
            this.AddEvolutionProgress(evolutionPerDestroyedBase, true);
            AmplitudeWebClient instance = AmplitudeWebClient.Instance;
            if (!instance.Enabled)
            {
                return;
            }
            instance.OnEvolutionPointAdd(evolutionPerDestroyedBase, "BaseDestroyed");
        }

        /// <summary>
        /// Collects alien units for a mission from the bases tied to it; if none are found, it
        /// falls back to temporary default units except for scavenging and ambush missions.
        /// </summary>
        public override List<GeoTacUnit> GetDeploymentForMission(GeoMission mission, int factionDeployment)
        {
            List<GeoTacUnit> deployedUnits = new List<GeoTacUnit>();
            bool useDefaultUnits = true;
            IEnumerable<GeoSite> sourceSites = null;
            if (mission is GeoHavenDefenseMission)
            {
                sourceSites = ((GeoHavenDefenseMission)mission).AttackingSites;
            }
            else if (mission is GeoAlienBaseMission)
            {
                // Alien base missions get the base's own units first, then units of every base
                // whose range covers the mission site.
                GeoAlienBase alienBase = ((GeoAlienBaseMission)mission).AlienBase;
                deployedUnits.AddRange(alienBase.Site.TacUnits);
                sourceSites = (from p in this.Bases
                              where p.SitesInRange.Contains(mission.Site)
                              select p).Select((GeoAlienBase s) => s.Site);
            }
            else if (mission is GeoScavengingMission || mission is GeoAmbushMission)
            {
                IEnumerable<GeoAlienBase> source = from p in this.Bases
                                                   where p.SitesInRange.Contains(mission.Site)
                                                   select p;
                // Scavenging and ambush deployments may end up empty, because the default-unit
                // fallback is turned off.
                useDefaultUnits = false;
                sourceSites = source.Select((GeoAlienBase s) => s.Site);
            }
            else if (mission is GeoPhoenixBaseDefenseMission)
            {
                sourceSites = (from p in this.Bases
                              where p.SitesInRange.Contains(mission.Site)
                              select p).Select((GeoAlienBase s) => s.Site);
            }
            if (sourceSites != null)
            {
                using (IEnumerator<GeoSite> enumerator = sourceSites.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        GeoSite sourceSite = enumerator.Current;
                        deployedUnits.AddRange(sourceSite.TacUnits);
                    }
                }
            }
            if (deployedUnits.Count == 0 && useDefaultUnits)
            {
                deployedUnits.AddRange(from s in this.FactionDef.DefaultUnits
                              select this._level.CreateTacUnit(s, this));
                foreach (GeoTacUnit geoTacUnit in deployedUnits)
                {
                    // Default units are marked temporary, apart from units stored at a site.
                    geoTacUnit.TemporaryUnit = true;
                }
            }
            return deployedUnits;
        }

        /// <summary>
        /// Splits each mutation class's ChanceWeight evenly across its units so a class's total
        /// weight does not grow with unit count. A weight of 6 over 3 units gives each unit 2.
        /// </summary>
        public static List<ActorDeployData> DistributeActorDeploymentWeight(IEnumerable<GeoTacUnit> units)
        {
            Dictionary<TacUnitClassDef, float> classWeights = (from u in units.OfType<GeoAlienMutationClass>()
                                                               group u by (AlienMutationClassDef)u.ClassDef into u
                                                               select u).ToDictionary((IGrouping<AlienMutationClassDef, GeoAlienMutationClass> u) => (TacUnitClassDef)u.Key, (IGrouping<AlienMutationClassDef, GeoAlienMutationClass> u) => u.Key.ChanceWeight / (float)u.Count<GeoAlienMutationClass>());
            List<ActorDeployData> deployDataList = new List<ActorDeployData>();
            foreach (GeoTacUnit geoTacUnit in units)
            {
                ActorDeployData deployData = geoTacUnit.CreateDeployData();
                float chanceWeight;
                // Units that are not GeoAlienMutationClass find no entry and keep the weight
                // CreateDeployData gave them.
                if (classWeights.TryGetValue(geoTacUnit.ClassDef, out chanceWeight))
                {
                    deployData.ChanceWeight = chanceWeight;
                }
                deployDataList.Add(deployData);
            }
            return deployDataList;
        }

        /// <summary>
        /// Snapshot for saving. The body part dictionary is flattened into two parallel lists in
        /// the same order, which LevelStartLoadedGame zips back by index.
        /// </summary>
        protected override object RecordExtendedInstanceData()
        {
            List<TacticalItemDef> evolutionHistory = new List<TacticalItemDef>(this._bodyPartEvolutions.Count);
            List<int> evolutionPoints = new List<int>(this._bodyPartEvolutions.Count);
            foreach (KeyValuePair<TacticalItemDef, int> keyValuePair in this._bodyPartEvolutions)
            {
                evolutionHistory.Add(keyValuePair.Key);
                evolutionPoints.Add(keyValuePair.Value);
            }
            return new GeoAlienFaction.ExtendedInstanceData
            {
                NextBaseBuildUpdate = ((this._baseBuildUpdateable != null) ? this._baseBuildUpdateable.NextUpdate : NextUpdate.Never),
                NextHavenAttackUpdate = ((this._havenAttackUpdateable != null) ? this._havenAttackUpdateable.NextUpdate : NextUpdate.Never),
                NextMistGeneratorActivationUpdate = ((this._mistGeneratorActivationUpdatable != null) ? this._mistGeneratorActivationUpdatable.NextUpdate : NextUpdate.Never),
                EvolutionProgress = this._evolutionProgress,
                EvolvedBodyparts = this._evolvedBodyparts.ToList<TacticalItemDef>(),
                BodyPartEvolutionHistory = evolutionHistory,
                BodyPartEvolutionPoints = evolutionPoints,
                SDI = this._sdi,
                MistEnabled = this._mistEnabled,
                AlienActivityEnabled = this._alienActivityEnabled
            };
        }

        /// <summary>
        /// Console command that flips the shared range display flag and applies it to each working
        /// base. It throws outside the geoscape.
        /// </summary>
        [ConsoleCommand(Command = "toggle_alien_base", Description = "Toggle displaying range of active alien bases")]
        public static void ToggleAlienBaseRange(IConsole console)
        {
            GeoAlienFaction alienFaction = GameUtl.CurrentLevel().GetComponent<GeoLevelController>().AlienFaction;
            if (alienFaction == null)
            {
                throw new ConsoleCommandException("This command can only be used in geoscape!");
            }
            GeoAlienFaction._debugShowBaseRanges = !GeoAlienFaction._debugShowBaseRanges;
            using (IEnumerator<GeoAlienBase> enumerator = alienFaction.Bases.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    GeoAlienBase geoAlienBase = enumerator.Current;
                    if (geoAlienBase.Site.State == GeoSiteState.Functioning)
                    {
                        geoAlienBase.Range.RangeIndicatorVisible = GeoAlienFaction._debugShowBaseRanges;
                    }
                }
            }
        }

        /// <summary>
        /// Console command that spawns one base at a random hidden nest site, if any.
        /// </summary>
        [ConsoleCommand(Command = "alien_spawn_base", Description = "Spawn new alien base")]
        public static void SpawnAlienBase(IConsole console)
        {
            GameUtl.CurrentLevel().GetComponent<GeoLevelController>().AlienFaction.SpawnNewAlienBase(false);
        }

        /// <summary>
        /// Console command that prints SDI, evolution, generator counts, base counts per type and
        /// attack counters for inspected Phoenix bases.
        /// </summary>
        [ConsoleCommand(Command = "alien_stats", Description = "Display stats about aliens.")]
        public static void AlienStats(IConsole console)
        {
            GeoAlienFaction alienFaction = GeoLevelController._ConsoleGetLevelController().AlienFaction;
            console.WriteLine(string.Format("SDI: {0}/{1}", alienFaction.SDI, alienFaction.MaxSDI), Array.Empty<object>());
            console.WriteLine(string.Format("Evolution: Progress {0}", alienFaction._evolutionProgress), Array.Empty<object>());
            console.WriteLine("Evolved bodyparts pool: " + string.Join<TacticalItemDef>(", ", alienFaction._evolvedBodyparts), Array.Empty<object>());
            console.WriteLine(string.Format("Mist Generators: {0}/{1}", alienFaction.ActiveGenerators.Count<GeoSite>(), alienFaction.InactiveGenerators.Count<GeoSite>() + alienFaction.ActiveGenerators.Count<GeoSite>()), Array.Empty<object>());
            console.WriteLine("Bases:", Array.Empty<object>());
            foreach (IGrouping<GeoAlienBaseTypeDef, GeoAlienBase> grouping in from p in alienFaction._bases
                                                                              group p by p.AlienBaseTypeDef)
            {
                console.WriteLine(string.Format("{0}: {1}", grouping.Key.Name.LocalizeEnglish(), grouping.Count<GeoAlienBase>()), Array.Empty<object>());
            }
            console.WriteLine("Known phoenix bases:", Array.Empty<object>());
            foreach (SiteAttackSchedule siteAttackSchedule in from p in alienFaction.PhoenixBaseAttackSchedule
                                                              where p.Site.GetInspected(alienFaction)
                                                              select p)
            {
                console.WriteLine(string.Format("{0} : {1}/{2}", siteAttackSchedule.Site.LocalizedSiteName, siteAttackSchedule.Counter, alienFaction.FactionDef.PhoenixBaseAttackMissionCounter), Array.Empty<object>());
            }
        }

        /// <summary>
        /// Goes through the SDI setter, so the value is clamped and palace ranges grow for positive
        /// amounts.
        /// </summary>
        [ConsoleCommand(Command = "alien_add_sdi", Description = "Add progress to SDI")]
        public static void AddSDI(IConsole console, int sdi)
        {
            GeoLevelController._ConsoleGetLevelController().AlienFaction.SDI += sdi;
        }

        /// <summary>
        /// Writes the progress directly, without unlocking parts for marks passed; later gains
        /// count marks from this new value.
        /// </summary>
        [ConsoleCommand(Command = "alien_set_evolution", Description = "Set progress of evolution")]
        public static void SetEvolutionProgress(IConsole console, int progress)
        {
            GeoLevelController._ConsoleGetLevelController().AlienFaction._evolutionProgress = progress;
        }

        /// <summary>
        /// Goes through AddEvolutionProgress, so each mark crossed unlocks a part.
        /// </summary>
        [ConsoleCommand(Command = "alien_add_evolution", Description = "Add evolution progress")]
        public static void AddEvolutionProgress(IConsole console, int progress)
        {
            GeoLevelController._ConsoleGetLevelController().AlienFaction.AddEvolutionProgress(progress, true);
        }

        /// <summary>
        /// Unlocks the first locked part whose name contains the given text, matching
        /// case-sensitively, and throws when none matches.
        /// </summary>
        [ConsoleCommand(Command = "alien_give_evolution", Description = "Give evolved bodypart as evolution")]
        public static void GiveEvolutionProgress(IConsole console, string bodypartName)
        {
            GeoAlienFaction alienFaction = GeoLevelController._ConsoleGetLevelController().AlienFaction;
            TacticalItemDef tacticalItemDef = alienFaction._potentialEvolutionBodyparts.FirstOrDefault((TacticalItemDef f) => f.name.Contains(bodypartName));
            if (tacticalItemDef == null)
            {
                throw new ConsoleCommandException("No available evolution bodpart '" + bodypartName + "'");
            }
            alienFaction.AddEvolvedBodypart(tacticalItemDef);
        }

        /// <summary>
        /// Iterates a copy because AddEvolvedBodypart removes each part from the list being read.
        /// </summary>
        [ConsoleCommand(Command = "alien_unlock_all_evolutions", Description = "Gives all evolutions to aliens")]
        public static void GiveAllEvolutions(IConsole console)
        {
            GeoAlienFaction alienFaction = GeoLevelController._ConsoleGetLevelController().AlienFaction;
            foreach (TacticalItemDef itemDef in alienFaction._potentialEvolutionBodyparts.ToArray())
            {
                alienFaction.AddEvolvedBodypart(itemDef);
            }
        }

        /// <summary>
        /// Console command that makes every scheduled Phoenix base visible and inspected for the
        /// aliens, so PhoenixBaseAttackCheck starts counting toward them.
        /// </summary>
        [ConsoleCommand(Command = "alien_reveal_phoenix", Description = "Reveals all phoenix bases to the aliens")]
        public static void RevealPhoenix(IConsole console)
        {
            GeoAlienFaction alienFaction = GameUtl.CurrentLevel().GetComponent<GeoLevelController>().AlienFaction;
            foreach (SiteAttackSchedule siteAttackSchedule in alienFaction.PhoenixBaseAttackSchedule)
            {
                siteAttackSchedule.Site.SetVisible((GeoFaction)alienFaction, true);
                siteAttackSchedule.Site.SetInspected((GeoFaction)alienFaction, true);
            }
        }

        /// <summary>
        /// Saved alien state, written by RecordExtendedInstanceData. Timer fields hold Never when
        /// the timer was stopped.
        /// </summary>
        [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
        public class ExtendedInstanceData
        {
            public NextUpdate NextBaseBuildUpdate;

            public NextUpdate NextHavenAttackUpdate;

            public NextUpdate NextMistGeneratorActivationUpdate;

            public int EvolutionProgress;

            public List<TacticalItemDef> EvolvedBodyparts;

            /// <summary>
            /// Parallel to BodyPartEvolutionPoints; both lists must have the same length and order.
            /// </summary>
            public List<TacticalItemDef> BodyPartEvolutionHistory = new List<TacticalItemDef>(0);

            public List<int> BodyPartEvolutionPoints = new List<int>(0);

            public int SDI;

            public bool MistEnabled;

            public bool AlienActivityEnabled;
        }

        /// <summary>
        /// Signature of SDIChanged: previous value, clamped new value, and requested change before
        /// clamping.
        /// </summary>
        public delegate void SDIChangedHandler(int oldValue, int newValue, int modification);
    }
}
