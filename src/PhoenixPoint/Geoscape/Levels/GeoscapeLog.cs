/*
 * Turns game events into a capped list of log entries and a list of countdown timers, and raises
 * an event for each new item so listeners can show it. Init hooks map, alien-faction and
 * per-faction events that apply to every faction, then SetViewerFaction hooks events of the one
 * faction whose player reads the log. Character health and stamina changes queue fully rested
 * containers, and a per-frame update started in Init turns that queue into entries and drops
 * expired timers. Every entry passes through AddEntry, which fills in defaults and enforces the
 * size cap before notifying listeners.
 */
using AK.Wwise;
using Base;
using Base.Core;
using Base.Entities.Statuses;
using Base.Serialization.General;
using Base.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Missions;
using PhoenixPoint.Geoscape.Entities.PhoenixBases;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Geoscape.Entities.Research.Requirement;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels.Factions;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Levels
{
    /// <summary>
    /// Handles spawning of Geoscape log messages based on game events
    /// </summary>
    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    public class GeoscapeLog
    {
        /// <summary>
        /// Raised for each stored entry; the actor is the map object the entry relates to and may
        /// be null.
        /// </summary>
        public delegate void GeoscapeLogHandler(GeoscapeLogEntry entry, GeoActor actor);

        /// <summary>
        /// Raised for each new countdown; the actor is the site the countdown concerns.
        /// </summary>
        public delegate void GeoscapeTimedEventHandler(GeoscapeTimedEvent ev, GeoActor actor);
        public event GeoscapeLogHandler OnNewEntry;
        public event GeoscapeTimedEventHandler OnNewTimedEvent;

        /// <summary>
        /// Only the plain entries are marked for saving; timed events are rebuilt from attack
        /// schedules whenever SetViewerFaction runs.
        /// </summary>
        [SerializeMember]
        private readonly List<GeoscapeLogEntry> _entries = new List<GeoscapeLogEntry>();

        /// <summary>
        /// Countdowns currently shown; ProcessQueuedEvents removes each one once its end time has
        /// passed.
        /// </summary>
        private List<GeoscapeTimedEvent> _timedEvents = new List<GeoscapeTimedEvent>();
        /// <summary>
        /// When false, AddEntry drops entries without storing them or raising OnNewEntry; timed
        /// events are not affected.
        /// </summary>
        public bool LoggingEnabled = true;
        public IEnumerable<GeoscapeLogEntry> Entries => _entries;
        public IEnumerable<GeoscapeTimedEvent> TimedEvents => _timedEvents;
        public TimeUnit DateNow => _level.Timing.Now;

        /// <summary>
        /// Set by Init; SetViewerFaction returns early while this is still null.
        /// </summary>
        private GeoLevelController _level;

        private GeoscapeLogMessagesDef _messagesDef;

        /// <summary>
        /// The viewer faction whose own events are logged; handlers that compare against it skip or
        /// keep events depending on whether they concern this faction.
        /// </summary>
        private GeoFaction _faction;
        /// <summary>
        /// Containers found fully rested since the last frame; filled by CheckForRestedInContainer
        /// and emptied by ProcessQueuedEvents after one message per container.
        /// </summary>
        private List<IGeoCharacterContainer> _justRestedContainer = new List<IGeoCharacterContainer>();

        /// <summary>
        /// AddEntry trims before adding, so the list settles at 51 entries: with 51 stored, one old
        /// entry is removed and the new one brings it back to 51.
        /// </summary>
        private const int MaxLogSize = 50;

        private IUpdateable _processMessagesUpdateable;

        /// <summary>
        /// Must run before SetViewerFaction can take effect, since it sets _level; the
        /// subscriptions made here are never swapped when the viewer changes.
        /// </summary>
        public void Init(GeoLevelController level, GeoscapeLogMessagesDef messagesDef)
        {
            _level = level;
            _messagesDef = messagesDef;

            // Starts the per-frame loop that flushes rested containers and expires timers; Uninit
            // stops it.
            _processMessagesUpdateable = _level.GameTiming.Start(ProcessQueuedEvents, NextUpdate.NextFrame);

            _level.Map.SiteMissionStarted += Map_SiteMissionStarted;
            _level.Map.SiteMissionEnded += Map_SiteMissionEnded;

            _level.AlienFaction.SDIChanged += AlienFaction_SDIChanged;

            // Every faction, the viewer included, reports haven zones, diplomacy and research
            // here; the research handlers skip the viewer's own events themselves.
            foreach (GeoFaction faction in _level.Factions)
            {
                faction.SiteAttackScheduled += OnFactionSiteAttackScheduled;
                faction.OnHavenZoneCompleted += Faction_OnHavenZoneCompleted;
                faction.Diplomacy.OnFactionDiplomacyStateChanged += OnFactionDiplomacyStateChanged;
                faction.ResearchStartedEventHandler += Faction_ResearchStarted;
                faction.ResearchCompletedEventHandler += Faction_ResearchCompleted;
                
            }
            // Hooks the viewer's own events and rebuilds the countdowns for attacks already
            // scheduled against it.
            SetViewerFaction(level.ViewerFaction);
        }

        public void Uninit()
        {
            // Stops only the per-frame update; event subscriptions made in Init and
            // SetViewerFaction stay in place.
            _processMessagesUpdateable?.Stop();
            _processMessagesUpdateable = null;
        }

        /// <summary>
        /// Moves viewer-specific subscriptions from the previous faction to the new one, so events
        /// from a faction no longer viewed stop producing entries. Passing null only unhooks the
        /// old faction and leaves the existing countdowns as they are.
        /// </summary>
        public void SetViewerFaction(GeoFaction faction)
        {
            if (_level == null)
            {
                return;
            }

            // Every handler added below is removed here before the field is replaced, so each
            // handler stays attached to at most one viewer faction at a time.
            if (_faction != null)
            {
                if (_faction.Manufacture != null)
                {
                    _faction.CharacterDied -= OnFactionCharacterDied;
                }

                _faction.ScannerCompletedScan -= OnFactionScannerCompletedScan;
                _faction.ItemManufacturedEventHandler -= OnFactionItemManufactured;
                _faction.ResearchCompletedEventHandler -= OnFactionResearchCompleted;
                _faction.VehicleMaintenaceChanged -= OnFactionVehicleMaintenaceChanged;
                _faction.CharacterAdded -= OnFactionCharacterAdded;
                _faction.CharacterRemoved -= Onfaction_CharacterRemoved;
                if (_faction.Research != null)
                {
                    _faction.Research.OnResearchAvailable -= Research_OnResearchAvailable;
                }

                // Base, capture, storage and recruit events exist only on the Phoenix faction
                // type, so they are hooked only when the viewer is one.
                if (_faction is GeoPhoenixFaction geoPhoenixFaction)
                {
                    geoPhoenixFaction.OnFactionFacilityStateChanged -= OnFactionFacilityStateChanged;
                    geoPhoenixFaction.OnCaptureUnit -= PhoenixFaction_OnCaptureUnit;
                    geoPhoenixFaction.LowOnFoodChanged -= PhoenixFaction_LowOnFoodChanged;
                    geoPhoenixFaction.LivingQuarterFullChanged -= PhoenixFaction_LivingQuarterFullChanged;
                    geoPhoenixFaction.ContaimentFullChanged -= PhoenixFaction_ContaimentFullChanged;
                    geoPhoenixFaction.StorageFullChanged -= PhoenixFaction_StorageFullChanged;
                    geoPhoenixFaction.OnFactionBaseUnderpoweredChanged -= PhoenixFaction_OnFactionBaseUnderpoweredChanged;
                    geoPhoenixFaction.OnRecruitJoinedFaction -= PhoenixFaction_OnRecruitJoinedFaction;
                }

                // Character stat handlers are attached per character, so each current member must
                // be unhooked individually.
                foreach (GeoCharacter character in _faction.Characters)
                {
                    UnwireCharacter(character);
                }

            }

            _faction = faction;

            if (_faction == null)
            {
                return;
            }

            _faction.CharacterDied += OnFactionCharacterDied;
            _faction.ScannerCompletedScan += OnFactionScannerCompletedScan;
            _faction.ItemManufacturedEventHandler += OnFactionItemManufactured;
            _faction.ResearchCompletedEventHandler += OnFactionResearchCompleted;
            _faction.VehicleMaintenaceChanged += OnFactionVehicleMaintenaceChanged;
            _faction.CharacterAdded += OnFactionCharacterAdded;
            _faction.CharacterRemoved += Onfaction_CharacterRemoved;
            if (_faction.Research != null)
            {
                _faction.Research.OnResearchAvailable += Research_OnResearchAvailable;
            }

            if (_faction is GeoPhoenixFaction phoenixFaction)
            {
                phoenixFaction.OnFactionFacilityStateChanged += OnFactionFacilityStateChanged;
                phoenixFaction.OnCaptureUnit += PhoenixFaction_OnCaptureUnit;
                phoenixFaction.LowOnFoodChanged += PhoenixFaction_LowOnFoodChanged;
                phoenixFaction.LivingQuarterFullChanged += PhoenixFaction_LivingQuarterFullChanged;
                phoenixFaction.ContaimentFullChanged += PhoenixFaction_ContaimentFullChanged;
                phoenixFaction.StorageFullChanged += PhoenixFaction_StorageFullChanged;
                phoenixFaction.OnFactionBaseUnderpoweredChanged += PhoenixFaction_OnFactionBaseUnderpoweredChanged;
                phoenixFaction.OnRecruitJoinedFaction += PhoenixFaction_OnRecruitJoinedFaction;
            }

            // Existing members are hooked here; members joining later are hooked through
            // OnFactionCharacterAdded.
            foreach (GeoCharacter character in _faction.Characters)
            {
                WireCharacter(character);
            }

            // Countdowns belong to the previous viewer, so they are discarded and rebuilt from
            // every other faction's schedules that target a site the new viewer owns.
            _timedEvents.Clear();
            foreach (GeoFaction otherFaction in _level.Factions)
            {
                if (otherFaction == _faction)
                {
                    continue;
                }

                foreach (SiteAttackSchedule schedule in otherFaction.PhoenixBaseAttackSchedule)
                {
                    if (schedule.HasAttackScheduled && schedule.Site.Owner == _faction)
                    {
                        ShowBaseDefenseTimer(otherFaction, schedule);
                    }
                }
            }
        }

        /// <summary>
        /// Runs every frame because it always returns NextFrame. Rested containers are turned into
        /// messages here, one frame after they are found, so a container reported by several
        /// characters in the same frame gets a single message.
        /// </summary>
        public NextUpdate ProcessQueuedEvents(Timing timing)
        {
            foreach (IGeoCharacterContainer container in _justRestedContainer)
            {
                GeoscapeLogEntry entry = new GeoscapeLogEntry
                {
                    Text = _messagesDef.AircraftCrewReadyMessage,
                    Parameters = new[] { new LocalizedTextBind(container.Name, true) }
                };

                AddEntry(entry);
            }

            // Cleared after the loop because the list must not change while it is enumerated.
            if (_justRestedContainer.Count > 0)
            {
                _justRestedContainer.Clear();
            }

            // Removing at i shifts the next item down into slot i, so i is decremented to check
            // that slot again; for example with three items where the first has expired, the
            // second is checked next at index 0.
            for (int i = 0; i < _timedEvents.Count; i++)
            {
                GeoscapeTimedEvent timedEvent = _timedEvents[i];
                if (timedEvent.TimeEnd < _level.Timing.Now)
                {
                    _timedEvents.RemoveAt(i);
                    i--;
                }
            }

            return NextUpdate.NextFrame;
        }

        /// <summary>
        /// Single entry point for stored messages: fills defaults, caps the list, then notifies
        /// listeners with the related actor.
        /// </summary>
        private void AddEntry(GeoscapeLogEntry entry, GeoActor actor = null)
        {
            if (!LoggingEnabled)
            {
                return;
            }

            // An unset date means the event happened now, so handlers never need to set EventDate
            // themselves.
            if (entry.EventDate == TimeUnit.Zero)
            {
                entry.EventDate = DateNow;
            }

            // Normalised to an empty array so listeners can read Parameters without a null check.
            if (entry.Parameters == null)
            {
                entry.Parameters = new LocalizedTextBind[] { };
            }

            while (_entries.Count > MaxLogSize)
            {
                _entries.RemoveAt(0);
            }

            _entries.Add(entry);

            OnNewEntry?.Invoke(entry, actor);
        }

        /// <summary>
        /// Unlike AddEntry this is neither gated by LoggingEnabled nor capped; entries leave the
        /// list only through expiry in ProcessQueuedEvents or the reset in SetViewerFaction.
        /// </summary>
        private void AddTimedEntry(GeoscapeTimedEvent entry, GeoActor actor = null)
        {
            _timedEvents.Add(entry);
            OnNewTimedEvent?.Invoke(entry, actor);
        }
        
        /// <summary>
        /// Only haven defense missions on sites the viewer has inspected produce an entry; every
        /// other mission start is ignored.
        /// </summary>
        private void Map_SiteMissionStarted(GeoSite site, GeoMission mission)
        {
            if (!site.GetInspected(_faction))
            {
                return;
            }

            if (mission is GeoHavenDefenseMission)
            {
                GeoFaction faction = _level.GetFaction(((GeoHavenDefenseMission)mission).AttackerFaction, false);
                PPFactionDef owner = site.Owner.Def.PPFactionDef;
                GeoscapeLogEntry entry = new GeoscapeLogEntry
                {
                    Text = _messagesDef.HavenUnderAttackMessage,
                    HighPriority = true,
                    Parameters = new LocalizedTextBind[] { site.SiteName, faction.Name }
                };

                // The site is passed as the actor so listeners can link the message to that haven.
                AddEntry(entry, site);

                // The sound follows the owner of the attacked haven; for an owner matching none of
                // the four faction defs, or a def whose sound is not valid, the entry is logged
                // without a sound.
                SharedData shared = GameUtl.GameComponent<SharedData>();
                AK.Wwise.Event msgSound = null;
                if (owner == shared.SynedrionFactionDef && _messagesDef.SoundHavenUnderAttack_Syn.IsValid())
                {
                    msgSound = _messagesDef.SoundHavenUnderAttack_Syn;
                }
                else if (owner == shared.AnuFactionDef && _messagesDef.SoundHavenUnderAttack_Anu.IsValid())
                {
                    msgSound = _messagesDef.SoundHavenUnderAttack_Anu;
                }
                else if (owner == shared.NewJerichoFactionDef && _messagesDef.SoundHavenUnderAttack_NJ.IsValid())
                {
                    msgSound = _messagesDef.SoundHavenUnderAttack_NJ;
                }
                else if (owner == shared.NeutralFactionDef && _messagesDef.SoundHavenUnderAttack_Ind.IsValid())
                {
                    msgSound = _messagesDef.SoundHavenUnderAttack_Ind;
                }

                if (msgSound != null)
                {
                    _level.View.QueueLogSound(entry, msgSound);
                }
            }
        }

        /// <summary>
        /// Reports the outcome of missions on sites the viewer has inspected. The type checks run
        /// in order and only the first matching branch runs, so each ended mission gives at most
        /// one entry.
        /// </summary>
        private void Map_SiteMissionEnded(GeoSite site, GeoMission mission)
        {
            if (!site.GetInspected(_faction))
            {
                return;
            }

            if (mission is GeoHavenDefenseMission havenDefense)
            {
                // Any status other than AttackersWon counts as repelled, so the haven gets either
                // a destroyed or a repelled message.
                bool attackSucceeded = havenDefense.Status == GeoscapeMissionStatus.AttackersWon;
                GeoFaction faction = _level.GetFaction(havenDefense.AttackerFaction, false);
                GeoscapeLogEntry entry = new GeoscapeLogEntry
                {
                    Text = attackSucceeded ? _messagesDef.HavenDestroyedMessage : _messagesDef.HavenRepelledAttackMessage,
                    Parameters = new LocalizedTextBind[] { site.SiteName, faction.Name }
                };
                
                AddEntry(entry, site);

                if (attackSucceeded && _messagesDef.SoundHavenDestroyed.IsValid())
                {
                    _level.View.QueueLogSound(entry, _messagesDef.SoundHavenDestroyed);
                }
            }
            else if (mission is GeoAlienBaseAssaultMission alienBaseAssault)
            {
                if (alienBaseAssault.Status == GeoscapeMissionStatus.AttackersWon)
                {
                    GeoFaction faction = _level.GetFaction(alienBaseAssault.AttackerFaction, false);
                    GeoscapeLogEntry entry = new GeoscapeLogEntry
                    {
                        Text = _messagesDef.AlienBaseDestroyedMessage,
                        Parameters = new LocalizedTextBind[] { site.SiteName, faction.Name }
                    };
                    AddEntry(entry, site);
                }
            }
            else if (mission is GeoAlienBaseMission alienBaseMission)
            {
                GeoAlienBase alienBase = alienBaseMission.AlienBase;
                // Logged only when the base site ended up destroyed; the viewer faction is named
                // as the destroyer and the base type name as the target.
                if (alienBase.Site.State == GeoSiteState.Destroyed)
                {
                    GeoAlienBaseTypeDef typeDef = alienBase.AlienBaseTypeDef;
                    GeoscapeLogEntry entry = new GeoscapeLogEntry
                    {
                        Text = _messagesDef.AlienBaseDestroyedMessage,
                        Parameters = new LocalizedTextBind[] { typeDef.Name, _faction.Name }
                    };
                    AddEntry(entry, site);
                }
            }
            else if (mission is GeoCustomMission customMission)
            {
                GeoscapeLogEntry entry = new GeoscapeLogEntry
                {
                    Text = _messagesDef.CustomMissionCompletedMessage,
                    Parameters = new LocalizedTextBind[] { customMission.MissionName }
                };
                AddEntry(entry, site);
            }
            else if (mission is GeoPhoenixBaseDefenseMission baseAssaultMission)
            {
                // Only a lost Phoenix base is logged; a successful defense adds nothing here.
                if (baseAssaultMission.PhoenixBase.Site.State == GeoSiteState.Destroyed)
                {
                    GeoFaction faction = _level.GetFaction(baseAssaultMission.AttackerFaction, false);
                    GeoscapeLogEntry entry = new GeoscapeLogEntry
                    {
                        Text = _messagesDef.PhoenixBaseDestroyedMessage,
                        Parameters = new LocalizedTextBind[] { baseAssaultMission.Site.SiteName, faction.Name }
                    };
                    AddEntry(entry, site);
                }
            }
        }

        /// <summary>
        /// Only transitions into Functioning or Damaged are logged; any other new state is ignored.
        /// </summary>
        private void OnFactionFacilityStateChanged(GeoFaction faction, GeoPhoenixFacility facility, GeoPhoenixFacility.FacilityState prevState)
        {
            if (facility.State == GeoPhoenixFacility.FacilityState.Functioning)
            {
                // Functioning after Repairing means a repair finished; reaching Functioning from
                // any other state is treated as newly built.
                bool isRepaired = prevState == GeoPhoenixFacility.FacilityState.Repairing;
                GeoscapeLogEntry entry = new GeoscapeLogEntry
                {
                    Text = isRepaired ? _messagesDef.FacilityRepairedMessage : _messagesDef.FacilityCompletedMessage,
                    Parameters = new LocalizedTextBind[] { facility.ViewElementDef.DisplayName1,
                        facility.PxBase.Site.SiteName }
                };

                AddEntry(entry, facility.PxBase.Site);

                // The construction sound plays only for newly built facilities, not for repairs.
                if (!isRepaired)
                {
                    _level.View.QueueLogSound(entry, _messagesDef.SoundConstructionComplete);
                }
            }
            else if (facility.State == GeoPhoenixFacility.FacilityState.Damaged)
            {
                GeoscapeLogEntry entry = new GeoscapeLogEntry
                {
                    Text = _messagesDef.FacilityDamagedMessage,
                    Parameters = new LocalizedTextBind[] { facility.ViewElementDef.DisplayName1,
                        facility.PxBase.Site.SiteName }
                };
                AddEntry(entry, facility.PxBase.Site);
            }
        }

        private void OnFactionScannerCompletedScan(GeoFaction faction, GeoScanner scanner)
        {
            GeoscapeLogEntry entry = new GeoscapeLogEntry
            {
                Text = _messagesDef.ScanCompletedMessage,
            };

            AddEntry(entry);

            if (_messagesDef.SoundScanComplete.IsValid())
            {
                _level.View.QueueLogSound(entry, _messagesDef.SoundScanComplete);
            }
        }

        /// <summary>
        /// Attacks on sites the viewer does not own are ignored; otherwise a high-priority entry is
        /// logged and a countdown to the attack is started.
        /// </summary>
        void OnFactionSiteAttackScheduled(GeoFaction faction, SiteAttackSchedule target)
        {
            if (target.Site.Owner != _faction)
            {
                return;
            }
            GeoscapeLogEntry entry = new GeoscapeLogEntry
            {
                HighPriority = true,
                Text = _messagesDef.PhoenixBaseWillBeAttackedMessage,
                Parameters = new LocalizedTextBind[] { faction.Name, target.Site.SiteName }
            };
            AddEntry(entry, target.Site);
            ShowBaseDefenseTimer(faction, target);
        }

        /// <summary>
        /// The countdown runs from when the attack was scheduled to when it is due. Its text is
        /// produced by a closure each time it is requested, so the hours shown keep falling as game
        /// time advances.
        /// </summary>
        void ShowBaseDefenseTimer(GeoFaction faction, SiteAttackSchedule target)
        {
            GeoscapeTimedEvent timedEvent = new GeoscapeTimedEvent
            {
                TimeStart = target.ScheduledAt,
                TimeEnd = target.ScheduledFor,
                UpdateTextHandler = () =>
                {
                    // Rounded up, so any part of an hour counts as a full one: 90 minutes left
                    // gives 1.5 hours, shown as 2.
                    int hoursLeft = Mathf.CeilToInt((float)(target.ScheduledFor - _level.Timing.Now).TimeSpan.TotalHours);
                    return string.Format(_messagesDef.PhoenixBaseAtackTimedMessage.Localize(), faction.Name.Localize(), target.Site.LocalizedSiteName, hoursLeft);
                }
            };
            AddTimedEntry(timedEvent, target.Site);
        }

        /// <summary>
        /// Values are maintenance amounts where 0 means fully repaired. Tracing cases: 10 to 0 logs
        /// repaired, 0 to 20 logs damaged, and 30 to 10 logs nothing because the vehicle improved
        /// without finishing.
        /// </summary>
        private void OnFactionVehicleMaintenaceChanged(GeoFaction faction, GeoVehicle vehicle, int oldValue, int newValue)
        {
            // Checked first, so a change that ends at 0 is always reported as repaired, never as
            // damaged.
            bool isFullyRepaired = newValue == 0;
            bool isDamaged = newValue > oldValue;

            LocalizedTextBind msg = null;
            if (isFullyRepaired)
            {
                msg = _messagesDef.AircraftRepairedMessage;
            }
            else if (isDamaged)
            {
                msg = _messagesDef.AircraftDamagedMessage;
            }

            if (msg != null)
            {
                GeoscapeLogEntry entry = new GeoscapeLogEntry
                {
                    Text = msg,
                    Parameters = new LocalizedTextBind[] { new LocalizedTextBind(vehicle.Name, true) }
                };
                AddEntry(entry, vehicle);
            }
        }

        /// <summary>
        /// Only deaths on a mission or from starvation are logged; any other reason produces no
        /// entry.
        /// </summary>
        private void OnFactionCharacterDied(GeoFaction faction, GeoCharacter charater, IGeoCharacterContainer container, CharacterDeathReason reason)
        {
            LocalizedTextBind msg = null;
            switch (reason)
            {
                case CharacterDeathReason.DiedOnMission:
                    msg = _messagesDef.SoldierKilledMessage;
                    break;
                case CharacterDeathReason.Starvation:
                    msg = _messagesDef.CharacterDiedStarvationMessage;
                    break;
            }

            if (msg != null)
            {
                GeoscapeLogEntry entry = new GeoscapeLogEntry
                {
                    Text = msg,
                    Parameters = new LocalizedTextBind[] { new LocalizedTextBind(charater.DisplayName, true) }
                };

                // The container becomes the linked actor only if it is a GeoActor; otherwise the
                // cast yields null and the entry has no actor.
                AddEntry(entry, container as GeoActor);
            }
        }

        /// <summary>
        /// Hooked only on the viewer faction; Faction_ResearchCompleted returns early for the
        /// viewer, so each completion is logged once.
        /// </summary>
        private void OnFactionResearchCompleted(GeoFaction faction, ResearchElement research)
        {
            ResearchDef researchDef = research.ResearchDef;

            GeoscapeLogEntry entry = new GeoscapeLogEntry
            {
                Text = _messagesDef.ResearchCompletedMessage,
                Parameters = new LocalizedTextBind[] { researchDef.ViewElementDef.HasLocalizationParams ? new LocalizedTextBind(research.GetLocalizedName(), true) : researchDef.ViewElementDef.DisplayName1 },
            };

            AddEntry(entry);
            _level.View.QueueLogSound(entry, _messagesDef.SoundResearchComplete);
        }

        private void OnFactionItemManufactured(GeoFaction faction, IManufacturable item)
        {
            GeoscapeLogEntry entry = new GeoscapeLogEntry
            {
                Text = _messagesDef.ItemManufactureCompletedMessage,
                Parameters = new LocalizedTextBind[] { item.RelatedItemDef.GetDisplayName() }
            };

            AddEntry(entry);
        }

        /// <summary>
        /// Detaches stat handlers so a departed character's health and stamina changes stop
        /// reaching this log.
        /// </summary>
        private void Onfaction_CharacterRemoved(GeoFaction controller, GeoCharacter character, IGeoCharacterContainer container)
        {
            UnwireCharacter(character);
        }

        private void OnFactionCharacterAdded(GeoFaction controller, GeoCharacter character, IGeoCharacterContainer container)
        {
            WireCharacter(character);
        }

        /// <summary>
        /// Fatigue can be null, so stamina is touched only when present; this must mirror
        /// WireCharacter exactly so every added handler is removed.
        /// </summary>
        private void UnwireCharacter(GeoCharacter character)
        {
            character.Health.StatChangeEvent -= Health_StatChangeEvent;
            if (character.Fatigue != null)
            {
                character.Fatigue.Stamina.StatChangeEvent -= Stamina_StatChangeEvent;
            }
        }

        private void WireCharacter(GeoCharacter character)
        {
            character.Health.StatChangeEvent += Health_StatChangeEvent;
            if (character.Fatigue != null)
            {
                character.Fatigue.Stamina.StatChangeEvent += Stamina_StatChangeEvent;
            }
        }

        /// <summary>
        /// Reacts only to a rise that leaves health at its full ratio; a drop, or a rise that stays
        /// below full, does nothing. The cast assumes the stat is a StatusStat owned by a
        /// GeoCharacter.
        /// </summary>
        private void Health_StatChangeEvent(BaseStat stat, StatChangeType change, float prevValue, float unclampedValue)
        {
            if (prevValue < (float)stat.Value && ((StatusStat)stat).Ratio >= 1f)
            {
                CheckForRestedInContainer((GeoCharacter)stat.Owner);
            }
        }

        /// <summary>
        /// Stamina reaching an integer value of 0 logs an exhaustion entry each time this event
        /// fires at that value; the check below separately handles stamina refilling to full.
        /// </summary>
        private void Stamina_StatChangeEvent(BaseStat stat, StatChangeType change, float prevValue, float unclampedValue)
        {
            if (stat.IntValue == 0)
            {
                GeoCharacter character = (GeoCharacter)stat.Owner;
                GeoscapeLogEntry entry = new GeoscapeLogEntry
                {
                    Text = _messagesDef.SoldierExhaustedMessage,
                    Parameters = new LocalizedTextBind[] { new LocalizedTextBind(character.DisplayName, true) }
                };
                AddEntry(entry);
            }

            // Same rule as for health: only a rise that ends at the full ratio can mark the
            // character's container as rested.
            if (prevValue < (float)stat.Value && ((StatusStat)stat).Ratio >= 1f)
            {
                CheckForRestedInContainer((GeoCharacter)stat.Owner);
            }
        }

        /// <summary>
        /// Queues a container once all of its characters are uninjured and fully rested. Vehicles
        /// are searched before sites, so a character found in both is judged by the vehicle.
        /// </summary>
        private void CheckForRestedInContainer(GeoCharacter restedCharacter)
        {
            // Skips work when the character's container is already queued for this frame,
            // preventing duplicate messages.
            if (_justRestedContainer.Any(v => v.GetAllCharacters().Contains(restedCharacter)))
            {
                return;
            }

            IGeoCharacterContainer container = _faction.Vehicles.FirstOrDefault(f => f.GetAllCharacters().Contains(restedCharacter));
            if (container == null)
            {
                container = _faction.Sites.FirstOrDefault(f => f.GetAllCharacters().Contains(restedCharacter));
            }
            // A character in neither a viewer vehicle nor a viewer site produces nothing.
            if (container == null)
            {
                return;
            }

            IEnumerable<GeoCharacter> characters = container.GetAllCharacters();
            // An empty container is never queued, since All would be true for an empty list.
            if (characters.Any())
            {
                // Characters without fatigue count as rested, so only injury and incomplete rest
                // keep the container off the queue.
                if (characters.All(c => !c.IsInjured && (c.Fatigue == null || c.Fatigue.IsFullyRested)))
                {
                    _justRestedContainer.Add(container);
                }
            }
        }

        /// <summary>
        /// A recruit placed where intended produces nothing; the entry is logged only when the
        /// recruit ended up in a different container, naming both.
        /// </summary>
        private void PhoenixFaction_OnRecruitJoinedFaction(GeoPhoenixFaction faction, GeoCharacter character, IGeoCharacterContainer container, IGeoCharacterContainer originalTargetContainer)
        {
            if(container == originalTargetContainer) 
            {
                return; 
            }

            GeoscapeLogEntry entry = new GeoscapeLogEntry
            {
                Text = _messagesDef.RecruitAutoTransferredMessage,
                Parameters = new LocalizedTextBind[] { new LocalizedTextBind(originalTargetContainer.Name, true), new LocalizedTextBind(container.Name, true) }
            };

            AddEntry(entry, container as GeoActor);
            _level.View.QueueLogSound(entry, _messagesDef.SoundHavenRecruit);
        }

        /// <summary>
        /// Fires on any change of the underpowered state, but only the change into underpowered is
        /// logged.
        /// </summary>
        private void PhoenixFaction_OnFactionBaseUnderpoweredChanged(GeoPhoenixFaction faction, GeoPhoenixBase @base)
        {
            if (!@base.Stats.Underpowered)
            {
                return;
            }

            GeoscapeLogEntry entry = new GeoscapeLogEntry
            {
                Text = _messagesDef.NotEnoughPowerMessage,
                Parameters = new LocalizedTextBind[] { @base.Site.SiteName }
            };
            AddEntry(entry, @base.Site);
        }

        private void PhoenixFaction_OnCaptureUnit(GeoTacUnit unit)
        {
            GeoscapeLogEntry entry = new GeoscapeLogEntry
            {
                Text = _messagesDef.AlienCaputredMessage,
                Parameters = new LocalizedTextBind[] { new LocalizedTextBind(unit.GetName(), true) }
            };
            AddEntry(entry);
        }

        /// <summary>
        /// Subscribed on every faction in Init, so zones completed by any faction, the viewer
        /// included, are logged with the faction's name.
        /// </summary>
        private void Faction_OnHavenZoneCompleted(GeoFaction faction, GeoHaven haven, GeoHavenZone zone)
        {
            GeoscapeLogEntry entry = new GeoscapeLogEntry
            {
                Text = _messagesDef.FactionConstructedZoneMessage,
                Parameters = new LocalizedTextBind[] { zone.Def.ViewElementDef.DisplayName1, haven.Site.SiteName, faction.Name }
            };
            AddEntry(entry);
        }

        /// <summary>
        /// Only changes in how another faction regards the viewer are logged; the state text comes
        /// from the reporting faction's diplomacy definition.
        /// </summary>
        private void OnFactionDiplomacyStateChanged(GeoFaction faction, GeoFaction towards, PartyDiplomacyState state, PartyDiplomacyState previousState)
        {
            if (towards != _faction)
            {
                return;
            }

            LocalizedTextBind stateText = faction.Diplomacy.Def.GetStateEntry(state).StateText;

            GeoscapeLogEntry entry = new GeoscapeLogEntry
            {
                Text = _messagesDef.FactionAttutudeChangedMessage,
                Parameters = new LocalizedTextBind[] { faction.Name, stateText }
            };

            AddEntry(entry);
        }
        
        /// <summary>
        /// Hooked on every faction in Init; the viewer's own research is skipped so only other
        /// factions' projects are reported here.
        /// </summary>
        private void Faction_ResearchStarted(GeoFaction faction, ResearchElement research)
        {
            if(faction == _faction)
            {
                return;
            }

            GeoscapeLogEntry entry = new GeoscapeLogEntry
            {
                Text = _messagesDef.FactionStartedResearchMessage,
                Parameters = new LocalizedTextBind[] { faction.Name, research.ResearchDef.ViewElementDef.DisplayName1 }
            };

            AddEntry(entry);
        }

        /// <summary>
        /// The viewer's completions are skipped because OnFactionResearchCompleted already logs
        /// them from the same event.
        /// </summary>
        private void Faction_ResearchCompleted(GeoFaction faction, ResearchElement research)
        {
            if (faction == _faction)
            {
                return;
            }

            GeoscapeLogEntry entry = new GeoscapeLogEntry
            {
                Text = _messagesDef.FactionCompletedResearchMessage,
                Parameters = new LocalizedTextBind[] { faction.Name, new LocalizedTextBind(research.GetLocalizedName(), true) }
            };

            AddEntry(entry);
        }

        /// <summary>
        /// Converts both values to whole percentages of MaxSDI, which must be nonzero for the
        /// integer division. Each percentage maps to the first trigger in list order that is at or
        /// above it, or 0 when none is. With MaxSDI 20 and triggers 25, 50, 75, going from 4 to 6
        /// gives 20% and 30%, mapping to 25 and 50, so an entry is logged.
        /// </summary>
        private void AlienFaction_SDIChanged(int oldValue, int newValue, int modification)
        {
            int oldratio = oldValue * 100 / _level.AlienFaction.MaxSDI;
            int newratio = newValue * 100 / _level.AlienFaction.MaxSDI;

            int oldstate = _messagesDef.SDIPercentageMessageTriggers.FirstOrDefault(i => i >= oldratio);
            int newstate = _messagesDef.SDIPercentageMessageTriggers.FirstOrDefault(i => i >= newratio);

            // Changes that stay inside the same trigger band log nothing; the entry's parameter is
            // the trigger value of the earlier band.
            if (oldstate != newstate)
            {
                GeoscapeLogEntry entry = new GeoscapeLogEntry
                {
                    Text = _messagesDef.SDIStateMesage,
                    Parameters = new LocalizedTextBind[] { new LocalizedTextBind(oldstate.ToString(), true) }
                };

                AddEntry(entry);
            }
        }

        /// <summary>
        /// Only the change to full is logged; becoming not full is ignored.
        /// </summary>
        private void PhoenixFaction_StorageFullChanged(bool full)
        {
            if (!full)
            {
                return;
            }

            GeoscapeLogEntry entry = new GeoscapeLogEntry
            {
                Text = _messagesDef.StorageFullMessage
            };

            AddEntry(entry);
        }

        /// <summary>
        /// Only the change to full is logged; becoming not full is ignored.
        /// </summary>
        private void PhoenixFaction_ContaimentFullChanged(bool full)
        {
            if (!full)
            {
                return;
            }

            GeoscapeLogEntry entry = new GeoscapeLogEntry
            {
                Text = _messagesDef.ContaimentFullMessage
            };

            AddEntry(entry);
        }

        /// <summary>
        /// Only the change to full is logged; becoming not full is ignored.
        /// </summary>
        private void PhoenixFaction_LivingQuarterFullChanged(bool full)
        {
            if (!full)
            {
                return;
            }

            GeoscapeLogEntry entry = new GeoscapeLogEntry
            {
                Text = _messagesDef.LivingQuartersFullMessage,
            };

            AddEntry(entry);
        }

        /// <summary>
        /// The flag is true when food runs short; only that change is logged.
        /// </summary>
        private void PhoenixFaction_LowOnFoodChanged(bool full)
        {
            if (!full)
            {
                return;
            }

            GeoscapeLogEntry entry = new GeoscapeLogEntry
            {
                Text = _messagesDef.NotEnoughFoodToFeedMessage,
            };

            AddEntry(entry);
        }

        /// <summary>
        /// Only research that has a counter requirement among its unlock requirements produces an
        /// entry when it becomes available; other research appears silently.
        /// </summary>
        private void Research_OnResearchAvailable(ResearchElement research)
        {
            if (research.GetUnlockRequirements().Any(r => r.IsCounterRequirement))
            {
                GeoscapeLogEntry entry = new GeoscapeLogEntry
                {
                    Text = _messagesDef.ResearchRequirementsMetMessage,
                    Parameters = new LocalizedTextBind[] { research.ResearchDef.ViewElementDef.DisplayName1 }
                };

                AddEntry(entry);
            }
        }
    }
}
