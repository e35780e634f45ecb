/*
 * Collects gameplay telemetry as JSON events and posts them in batches to Amplitude's HTTP API.
 * Each public On... method builds an event with CreateEvent or CreateGameEvent, fills its
 * event_properties and passes it to AddEvent. AddEvent enqueues the event in a concurrent queue
 * and arms a one-shot timer. The timer callback ProcessEvents drains up to ten events, hands them
 * to a background task running SendEventTask, and re-arms itself for ten seconds; ten or more
 * queued events trigger an immediate tick instead. SendEventTask posts the batch as form fields
 * and retries when a send fails. A lazily created singleton exposes Enabled, which combines a
 * console override, a suppression count and a stored option.
 */
using Base;
using Base.Assets;
using Base.AI;
using Base.Audio;
using Base.Build;
using Base.Core;
using Base.Entities.Effects;
using Base.Entities.Statuses;
using Base.Input;
using Base.Levels;
using Base.Utils;
using Base.Utils.GameConsole;
using Base.Utils.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Levels;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.View.ViewControllers.Inventory;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Home;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.FactionObjectives;
using PhoenixPoint.Tactical.UI;
using PhoenixPoint.Tactical.View;
using PhoenixPoint.Tactical.View.ViewStates;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using Timer = System.Threading.Timer;

internal class AmplitudeWebClient
{
  /// <summary>
  /// The collector's address; the start argument -telemetryUrl=URL sets it (Game.ApplyCommandLineArgs).
  /// </summary>
  internal static string AmplitudeApiUri = "https://api.amplitude.com/httpapi";
  private const string AmplitudeApiKey = "YOUR_AMPLITUDE_API_KEY";
  private const int EventsInQueueToBeginSending = 10;
  /// <summary>
  /// Pause after each failed send in SendEventTask; across ten attempts, a batch that never
  /// succeeds keeps its task busy for about 10 × 180 s = 30 minutes.
  /// </summary>
  private static readonly TimeSpan RetryTime = TimeSpan.FromSeconds(180f);
  /// <summary>
  /// Delay before the first timer tick and between later ticks; ProcessEvents re-arms the one-shot
  /// timer with this value after every drain.
  /// </summary>
  private static readonly TimeSpan CheckInterval = TimeSpan.FromSeconds(10f);
  private const int SendRetriesCount = 10;
  private const int MaxEventsInRequest = 10;
  /// <summary>
  /// The thread that calls AddEvent and the thread-pool thread running the timer callback both use
  /// this queue, hence a concurrent queue; events leave it only through ProcessEvents.
  /// </summary>
  private readonly ConcurrentQueue<JToken> _events = new ConcurrentQueue<JToken>();
  private static AmplitudeWebClient _instance;
  /// <summary>
  /// Counter written into each event's event_id; it starts at 1 and CreateEvent increments it once
  /// per event.
  /// </summary>
  private int _eventId = 1;
  private readonly RefCountedBool _suppressEvents = new RefCountedBool();
  /// <summary>
  /// Set only by the analytics console command; while true, Enabled is true regardless of
  /// suppression or the stored option.
  /// </summary>
  private bool _forceEnabled;
  private readonly PhoenixGame _phoenixGame;
  private readonly OptionsComponent _options;
  /// <summary>
  /// Created by the first AddEvent and used as a one-shot timer: every Change call passes -1 as the
  /// period, so a tick happens only when ProcessEvents or FlushEvents re-arms it.
  /// </summary>
  private Timer _eventsSendTimer;
  /// <summary>
  /// Captured once in the constructor, so every event in this run carries the same session_id.
  /// </summary>
  private readonly DateTime _sessionStartTime;
  private TimeSpan _gameStartTime;

  /// <summary>
  /// Creates the single instance on first access; the constructor resolves the game and options
  /// components at that moment and keeps those references for the object's lifetime.
  /// </summary>
  public static AmplitudeWebClient Instance => _instance ?? (_instance = new AmplitudeWebClient());

  /// <summary>
  /// The stored option defaults to -1 when absent, so without a positive stored value Enabled is
  /// true only through the console override. With option 1, Enabled is true unless the suppression
  /// flag converts to true, and the override wins over both.
  /// </summary>
  public bool Enabled => _forceEnabled || !(bool) _suppressEvents && _options.Options.Get(TelemetryDataSetting, -1) > 0;

  private string TelemetryDataSetting => "TelemetryInformationAccepted";

  private AmplitudeWebClient()
  {
    _sessionStartTime = DateTime.UtcNow;
    // The game and options components are looked up once here; Enabled and CreateGameEvent read
    // through these cached references.
    _phoenixGame = GameUtl.GameComponent<PhoenixGame>();
    _options = _phoenixGame.GetComponent<OptionsComponent>();
  }

  /// <summary>
  /// Raises the suppression count that Enabled reads through the flag's bool conversion; pair each
  /// call with DecSuppressEvents so the count returns to its earlier level.
  /// </summary>
  public void IncSuppressEvents() => _suppressEvents.IncRef();

  public void DecSuppressEvents() => _suppressEvents.DecRef();

  public void OnTacticalLevelStarted(bool isFromSave, string battleId)
  {
    // CreateGameEvent fills event_properties with GameID, GameTime and GameDifficulty, but the
    // next lines replace that object with a fresh one, so this event carries only Level,
    // IsFromSave and BattleID.
    JObject gameEvent = CreateGameEvent("Level Started");
    JObject eventProperties = new JObject();
    gameEvent["event_properties"] = eventProperties;
    eventProperties["Level"] = (JToken) GetCurrentLevel();
    eventProperties["IsFromSave"] = (JToken) isFromSave;
    eventProperties["BattleID"] = (JToken) battleId;
    AddEvent(gameEvent);
  }

  public void OnTacticalLevelFinished(TacticalFaction winnerFaction, string battleId)
  {
    JObject gameEvent = CreateGameEvent("Level Finished");
    JObject eventProperties = new JObject();
    gameEvent["event_properties"] = eventProperties;
    // A null winner faction is reported as "Unknown".
    eventProperties["Winner"] = (JToken) (winnerFaction?.TacticalFactionDef.GetName() ?? "Unknown");
    eventProperties["Level"] = (JToken) GetCurrentLevel();
    eventProperties["BattleID"] = (JToken) battleId;
    AddEvent(gameEvent);
  }

  public void OnGameStarted()
  {
    // Uses CreateEvent rather than CreateGameEvent, so this event has no event_properties.
    JObject ev = CreateEvent("Game Started");
    AddEvent(ev);
  }

  public void OnResourcesGiven(ResourcePack pack, string reason)
  {
    // An empty pack produces no event; the same check guards the other two pack overloads.
    if (pack.IsEmpty)
      return;
    OnResourcesChanged(pack.ByResourceType(ResourceType.Tech).RoundedValue, pack.ByResourceType(ResourceType.Materials).RoundedValue, pack.ByResourceType(ResourceType.Supplies).RoundedValue, pack.ByResourceType(ResourceType.Mutagen).RoundedValue, reason);
  }

  public void OnResourcesTaken(ResourcePack pack, string reason)
  {
    if (pack.IsEmpty)
      return;
    // Every amount is negated so one Resources event type records both gains and losses; taking 50
    // materials sends MatAmount = -50.
    OnResourcesChanged(-pack.ByResourceType(ResourceType.Tech).RoundedValue, -pack.ByResourceType(ResourceType.Materials).RoundedValue, -pack.ByResourceType(ResourceType.Supplies).RoundedValue, -pack.ByResourceType(ResourceType.Mutagen).RoundedValue, reason);
  }

  /// <summary>
  /// Passes the pack's rounded values on with their own sign, unlike OnResourcesTaken, which
  /// negates them.
  /// </summary>
  public void OnResourcesChanged(ResourcePack pack, string reason)
  {
    if (pack.IsEmpty)
      return;
    OnResourcesChanged(pack.ByResourceType(ResourceType.Tech).RoundedValue, pack.ByResourceType(ResourceType.Materials).RoundedValue, pack.ByResourceType(ResourceType.Supplies).RoundedValue, pack.ByResourceType(ResourceType.Mutagen).RoundedValue, reason);
  }

  /// <summary>
  /// All three pack overloads feed into this one; suppliesDelta is stored under the ResAmount key.
  /// </summary>
  public void OnResourcesChanged(int techDelta, int materialsDelta, int suppliesDelta, int mutDelta, string reason)
  {
    JObject ev = CreateGameEvent("Resources");
    // This returns the JObject that CreateGameEvent attached, so writes through obj land inside
    // ev.
    JToken obj = ev["event_properties"];
    obj["TechAmount"] = (JToken) techDelta;
    obj["MatAmount"] = (JToken) materialsDelta;
    obj["ResAmount"] = (JToken) suppliesDelta;
    obj["MutAmount"] = (JToken) mutDelta;
    obj["Reason"] = (JToken) reason;
    AddEvent(ev);
  }

  public void OnSoldierJoiningTheRoster(
    string soldierClass,
    int level,
    string faction,
    string reason)
  {
    JObject ev = CreateGameEvent("Recruit");
    JToken obj = ev["event_properties"];
    obj["SoldierClass"] = (JToken) soldierClass;
    obj["SoldierLevel"] = (JToken) level;
    obj["SoldierFaction"] = (JToken) faction;
    obj["Reason"] = (JToken) reason;
    AddEvent(ev);
  }

  public void OnManufactureEnd(string itemDef, int cost, int productionPoints)
  {
    JObject ev = CreateGameEvent("Manufacture");
    JToken obj = ev["event_properties"];
    obj["ItemDef"] = (JToken) itemDef;
    obj["CostProductionPoints"] = (JToken) cost;
    obj["ProductionPoints"] = (JToken) productionPoints;
    AddEvent(ev);
  }

  public void OnFacilityDemolish(string facilityDef)
  {
    JObject ev = CreateGameEvent("BaseDemolish");
    ev["event_properties"]["FacilityDef"] = (JToken) facilityDef;
    AddEvent(ev);
  }

  public void OnFacilityComplete(string facilityDef)
  {
    JObject ev = CreateGameEvent("BaseBuilding");
    ev["event_properties"]["FacilityDef"] = (JToken) facilityDef;
    AddEvent(ev);
  }

  public void OnResearchObtained(
    string researchDef,
    int cost,
    int researchPoints,
    string researchFaction,
    string faction,
    string reason)
  {
    JObject ev = CreateGameEvent("Research");
    JToken obj = ev["event_properties"];
    obj["ResearchDef"] = (JToken) researchDef;
    obj["CostResearchPoints"] = (JToken) cost;
    obj["ResearchPoints"] = (JToken) researchPoints;
    obj["ResearchFaction"] = (JToken) researchFaction;
    obj["Faction"] = (JToken) faction;
    obj["Reason"] = (JToken) reason;
    AddEvent(ev);
  }

  public void OnReputationChange(string faction, int repAmount, string reason)
  {
    JObject ev = CreateGameEvent("Reputation");
    JToken obj = ev["event_properties"];
    obj["Faction"] = (JToken) faction;
    obj["RepAmount"] = (JToken) repAmount;
    obj["Reason"] = (JToken) reason;
    AddEvent(ev);
  }

  public void OnHavenAttack(
    string defFaction,
    string invFaction,
    string zone,
    int defPower,
    int invPower)
  {
    JObject ev = CreateGameEvent("GeoBattle");
    JToken obj = ev["event_properties"];
    obj["DefFaction"] = (JToken) defFaction;
    obj["InvFaction"] = (JToken) invFaction;
    obj["Zone"] = (JToken) zone;
    obj["DefPower"] = (JToken) defPower;
    obj["InvPower"] = (JToken) invPower;
    AddEvent(ev);
  }

  public void OnEvolutionPointAdd(int amount, string reason)
  {
    JObject ev = CreateGameEvent("EvolutionProgress");
    JToken obj = ev["event_properties"];
    obj["Amount"] = (JToken) amount;
    obj["Reason"] = (JToken) reason;
    AddEvent(ev);
  }

  public void OnEnterSite(string type, string faction)
  {
    JObject ev = CreateGameEvent("VisitSite");
    JToken obj = ev["event_properties"];
    obj["SiteType"] = (JToken) type;
    obj["Faction"] = (JToken) faction;
    AddEvent(ev);
  }

  public void OnScanFinish(int amount)
  {
    JObject ev = CreateGameEvent("RevealedSitesFromScan");
    ev["event_properties"]["Amount"] = (JToken) amount;
    AddEvent(ev);
  }

  public void OnEncounterTriggered(string encounterId, string encounterType)
  {
    JObject ev = CreateGameEvent("EncountersByType");
    JToken obj = ev["event_properties"];
    obj["EncounterID"] = (JToken) encounterId;
    obj["EncounterType"] = (JToken) encounterType;
    AddEvent(ev);
  }

  public void OnAlienBasePromote(string baseType, string mutationType, int deployment)
  {
    JObject ev = CreateGameEvent("AlienBases");
    JToken obj = ev["event_properties"];
    obj["BaseType"] = (JToken) baseType;
    obj["MutationType"] = (JToken) mutationType;
    obj["Deployment"] = (JToken) deployment;
    AddEvent(ev);
  }

  public void OnSoldierStarvedToDeath(string soldierClass, int level)
  {
    JObject ev = CreateGameEvent("DiedFromStarvation");
    JToken obj = ev["event_properties"];
    obj["Class"] = (JToken) soldierClass;
    obj["Level"] = (JToken) level;
    AddEvent(ev);
  }

  /// <summary>
  /// Sent once per call with the battle's id; the BattleID value lets it be grouped with the Level
  /// Started and Level Finished events that carry the same id.
  /// </summary>
  public void OnMissionEndFatiguePerSoldier(
    string soldierClass,
    int level,
    int amount,
    string battleId)
  {
    JObject ev = CreateGameEvent("FatiguePerSoldier");
    JToken obj = ev["event_properties"];
    obj["Class"] = (JToken) soldierClass;
    obj["Level"] = (JToken) level;
    obj["Amount"] = (JToken) amount;
    obj["BattleID"] = (JToken) battleId;
    AddEvent(ev);
  }

  public void OnMissionEndEvolutionPointsToParts(string bodyPart, int amount, string battleId)
  {
    JObject ev = CreateGameEvent("EvolutionPointsToParts");
    JToken obj = ev["event_properties"];
    obj["BodyPart"] = (JToken) bodyPart;
    obj["Amount"] = (JToken) amount;
    obj["BattleID"] = (JToken) battleId;
    AddEvent(ev);
  }

  public void OnMissionEndDifficulty(
    int outcomeXP,
    int outcomeDeath,
    int outcomeHP,
    int expectedOutcome,
    string threatLevel,
    string missionType,
    string battleId)
  {
    JObject ev = CreateGameEvent("Difficulty");
    JToken obj = ev["event_properties"];
    obj["OutcomeXP"] = (JToken) outcomeXP;
    obj["OutcomeDeath"] = (JToken) outcomeDeath;
    obj["OutcomeHP"] = (JToken) outcomeHP;
    obj["ExpectedOutcome"] = (JToken) expectedOutcome;
    obj["ThreatLevel"] = (JToken) threatLevel;
    obj["MissionType"] = (JToken) missionType;
    obj["BattleID"] = (JToken) battleId;
    AddEvent(ev);
  }

  /// <summary>
  /// The float values go into the JSON unrounded, unlike resource amounts, which are rounded before
  /// they reach OnResourcesChanged.
  /// </summary>
  public void OnMissionEndPerWeaponStats(
    string weaponDef,
    float damageDealt,
    float apSpentShooting,
    int numberOfUses,
    string battleId)
  {
    JObject ev = CreateGameEvent("PerWeaponStats");
    JToken obj = ev["event_properties"];
    obj["WeaponDef"] = (JToken) weaponDef;
    obj["DamageDealt"] = (JToken) damageDealt;
    obj["APSpentShooting"] = (JToken) apSpentShooting;
    obj["NumberOfUses"] = (JToken) numberOfUses;
    obj["BattleID"] = (JToken) battleId;
    AddEvent(ev);
  }

  public void OnMissionEndPerSoldierStats(
    string soldierClass,
    int contributionPoints,
    int level,
    float damageDone,
    float damageTaken,
    float healingDone,
    bool isDead,
    string battleId)
  {
    JObject ev = CreateGameEvent("PerSoldierStats");
    JToken obj = ev["event_properties"];
    obj["Class"] = (JToken) soldierClass;
    obj["ContributionPoints"] = (JToken) contributionPoints;
    obj["Level"] = (JToken) level;
    obj["DamageDone"] = (JToken) damageDone;
    obj["DamageTaken"] = (JToken) damageTaken;
    obj["HealingDone"] = (JToken) healingDone;
    obj["IsDead"] = (JToken) isDead;
    obj["BattleID"] = (JToken) battleId;
    AddEvent(ev);
  }

  public void OnMissionEndPerSkillStats(
    string skillDef,
    float apSpentOnAbility,
    float wpSPentOnAbility,
    int numberOfUses,
    string battleId)
  {
    JObject ev = CreateGameEvent("PerSkillStats");
    JToken obj = ev["event_properties"];
    obj["SkillDef"] = (JToken) skillDef;
    obj["APSpentOnAbilities"] = (JToken) apSpentOnAbility;
    obj["WPSpentOnAbilities"] = (JToken) wpSPentOnAbility;
    obj["NumberOfUses"] = (JToken) numberOfUses;
    obj["BattleID"] = (JToken) battleId;
    AddEvent(ev);
  }

  public void OnMissionEndPerEncounteredEnemy(
    string enemyType,
    int amount,
    float deploymentCostAvg,
    string battleId)
  {
    JObject ev = CreateGameEvent("PerEncounteredEnemy");
    JToken obj = ev["event_properties"];
    obj["EnemyType"] = (JToken) enemyType;
    obj["Amount"] = (JToken) amount;
    obj["DeploymentCostAverage"] = (JToken) deploymentCostAvg;
    obj["BattleID"] = (JToken) battleId;
    AddEvent(ev);
  }

  /// <summary>
  /// Returns the active Unity scene's name, or "Unknown" when SceneManager reports no valid active
  /// scene.
  /// </summary>
  private string GetCurrentLevel()
  {
    Scene activeScene = SceneManager.GetActiveScene();
    return !activeScene.IsValid() ? "Unknown" : activeScene.name;
  }

  /// <summary>
  /// Passing false does not block sending; it only clears the override, so Enabled falls back to
  /// the suppression count and the stored option.
  /// </summary>
  [ConsoleCommand(Command = "analytics", Description = "(true/false) enable/disable analytics event sending")]
  public static void AnalyticsCommand(IConsole console, bool enable) => Instance._forceEnabled = enable;

  /// <summary>
  /// Timer callback on a thread-pool thread; the state argument is null and unused.
  /// </summary>
  private void ProcessEvents(object state)
  {
    List<JToken> jtokenList = null;
    JToken result;
    // Takes at most ten events per tick. With 23 queued, this tick sends 10, and the remaining 13
    // wait for the next tick or for the next AddEvent, which then finds 14 queued and flushes at
    // once.
    while ((jtokenList == null || jtokenList.Count < 10) && _events.TryDequeue(out result))
    {
      if (jtokenList == null)
        jtokenList = new List<JToken>();
      jtokenList.Add(result);
    }
    if (jtokenList != null)
    {
      // A single event is sent as a bare JSON object and several as a JSON array. Each batch runs
      // in its own task, so retry waits in SendEventTask do not hold up this callback.
      if (jtokenList.Count == 1)
      {
        new Task(new Action<object>(SendEventTask), jtokenList[0]).Start();
      }
      else
      {
        JArray ev = new JArray();
        foreach (JToken token in jtokenList)
          ev.Add(token);
        new Task(new Action<object>(SendEventTask), (object) ev).Start();
      }
    }
    // Re-arms the timer even when nothing was dequeued, so after the first event the queue is
    // polled every ten seconds.
    _eventsSendTimer.Change((int) CheckInterval.TotalMilliseconds, -1);
  }

  /// <summary>
  /// Builds the fields common to every event: insert_id is a fresh GUID for each event, and time is
  /// the UTC moment of creation as Unix time.
  /// </summary>
  private JObject CreateEvent(string eventType) => new JObject()
    {
      ["device_id"] = (JToken) SystemInfo.deviceUniqueIdentifier,
      ["session_id"] = (JToken) TimeUtils.ToUnixTime(_sessionStartTime),
      ["event_id"] = (JToken) _eventId++,
      ["insert_id"] = (JToken) Guid.NewGuid().ToString(),
      ["event_type"] = (JToken) eventType,
      ["time"] = (JToken) TimeUtils.ToUnixTime(DateTime.UtcNow),
      ["app_version"] = (JToken) RuntimeBuildInfo.Version,
      ["platform"] = (JToken) RuntimeBuildInfo.Platform,
      ["os_name"] = (JToken) RuntimeBuildInfo.Platform,
      ["ip"] = (JToken) "$remote"
    };

  private JObject CreateGameEvent(string eventType)
  {
    JObject ev = CreateEvent(eventType);
    JObject eventProperties = new JObject();
    // On... methods later read this object back through ev["event_properties"] and add their own
    // keys to it.
    ev["event_properties"] = eventProperties;
    eventProperties["GameID"] = (JToken) _phoenixGame.CurrentPPGameId.ToString();
    eventProperties["GameTime"] = (JToken) GetGameTimeInHours();
    eventProperties["GameDifficulty"] = (JToken) GetDifficultyString();
    return ev;
  }

  /// <summary>
  /// Returns campaign hours elapsed since the game definition's start time, or -1 when the current
  /// game time equals the default DateTime.
  /// </summary>
  private float GetGameTimeInHours()
  {
    // Subtracting the default DateTime gives the time since year 1; zero ticks means no game time
    // has been set.
    TimeSpan timeSpan = _phoenixGame.CurrentGameTime - new DateTime();
    if (timeSpan.Ticks == 0L)
      return -1f;
    // The start time is converted to a TimeSpan and removed; if CurrentGameTime is 36 hours past
    // it, the result is 36.0.
    return (float) (timeSpan - _phoenixGame.Def.GameStartTime.ToTimeSpan()).TotalHours;
  }

  private string GetDifficultyString()
  {
    GameDifficultyLevelDef currentDifficulty = _phoenixGame.CurrentDifficulty;
    // A missing difficulty is reported as "Unknown".
    return !(currentDifficulty == null) ? currentDifficulty.name : "Unknown";
  }

  /// <summary>
  /// The first event creates the timer, with its first tick after CheckInterval. Each event is
  /// enqueued, and once ten or more are waiting the timer fires at once instead of waiting.
  /// </summary>
  private void AddEvent(JObject ev)
  {
    if (_eventsSendTimer == null)
      _eventsSendTimer = new Timer(ProcessEvents, (object) null, CheckInterval, TimeSpan.FromMilliseconds(-1.0));
    _events.Enqueue((JToken) ev);
    if (_events.Count < 10)
      return;
    FlushEvents();
  }

  /// <summary>
  /// Change(0, -1) schedules the callback immediately in place of the pending ten-second tick;
  /// ProcessEvents then re-arms the usual interval.
  /// </summary>
  private void FlushEvents() => _eventsSendTimer.Change(0, -1);

  /// <summary>
  /// Runs on a Task; ev is either a single JObject or a JArray from ProcessEvents, serialized
  /// without indentation.
  /// </summary>
  private void SendEventTask(object ev)
  {
    Debug.Log(("Sending ev: " + ((JToken) ev).ToString(Formatting.None)));
    // Up to ten attempts; the loop exits early only when the response body reads "success". After
    // the tenth failure the batch is not requeued.
    for (int index = 10; index > 0; --index)
    {
      // Each attempt gets a new web client, disposed at the end of the using block before the
      // retry wait.
      using (TrustyWebClientWithTimeout uploader = new TrustyWebClientWithTimeout())
      {
        uploader.Encoding = Encoding.UTF8;
        NameValueCollection nameValueCollection = new NameValueCollection();
        // The request body is form-encoded with two fields: the key and the compact JSON text
        // under "event".
        nameValueCollection.Add("api_key", AmplitudeApiKey);
        nameValueCollection.Add("event", ((JToken) ev).ToString(Formatting.None));
        NameValueCollection data = nameValueCollection;
        try
        {
          byte[] bytes = uploader.UploadValues(AmplitudeApiUri, "POST", data);
          string result = Encoding.UTF8.GetString(bytes);
          // Any other response body is logged as a warning and, like an exception, counts as a
          // failed attempt.
          if (result == "success")
            break;
          Debug.LogWarning("Cannot send events to Amplitude, the result is: " + result);
        }
        catch (Exception ex)
        {
          Debug.LogWarning("Cannot send events to Amplitude: " + ex);
        }
      }
      // Blocks this task's thread for RetryTime; success breaks out before this line, so it runs
      // after every unsuccessful attempt, including the last.
      Task.Delay(RetryTime).Wait();
    }
  }
}
