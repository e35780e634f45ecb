/*
 * Scene component that holds references to shared defs and tuning values, found on the game object
 * returned by GameUtl.Game(). On Awake it instantiates one PPFaction per entry of FactionDefs, in
 * array order, through the DefRepository on that same game object. GetPPFaction then searches that
 * list by def.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base.AI;
using Base.Core;
using Base.Defs;
using Base.Entities.Statuses;
using Base.Levels;
using Base.Utils;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.GameTagsSharedData;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Geoscape.Entities.DifficultySystem;
using PhoenixPoint.Tactical.Eventus;
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using PhoenixPoint.Tactical.Entities.Effects;
using UnityEngine;
using UnityEngine.Serialization;

namespace PhoenixPoint.Common.Core
{
  /// <summary>
  /// DefaultExecutionOrder(-100) runs this Awake before scripts with the default order, so
  /// PPFactions is filled before they can query it.
  /// </summary>
  [DefaultExecutionOrder(-100)]
  public class SharedData : MonoBehaviour, IDebugInfoWriter
  {
    public AnimationInfos AnimationInfos = new AnimationInfos();
    [Header("Factions")]
    public PPFactionDef[] FactionDefs = new PPFactionDef[0];
    public PPFactionDef AlienFactionDef;
    public PPFactionDef PhoenixFactionDef;
    public PPFactionDef NewJerichoFactionDef;
    public PPFactionDef EnvironmentFactionDef;
    public PPFactionDef NeutralFactionDef;
    public PPFactionDef AnuFactionDef;
    public PPFactionDef SynedrionFactionDef;
    public readonly List<PPFaction> PPFactions = new List<PPFaction>();
    /// <summary>
    /// A single shared generator, seeded by the parameterless constructor when the component is
    /// created.
    /// </summary>
    public System.Random Random = new System.Random();
    [Header("Shooting")]
    public AnimationCurve ShootingSpreadTransform;
    [Header("Collision")]
    public PhysicMaterial DefaultCollisionMaterial;
    public MessagesByKeyDef MessagesByKeyDef;
    public RuntimeAnimatorController DummyAnimatorController;
    public LevelDef TacticalLevelDef;
    [Header("Skillpoints and Progression")]
    public float ExpConvertedToSkillpoints = 0.01f;
    public TacticalContributionSettings ContributionSettings = new TacticalContributionSettings();
    [Tooltip("How much of the experience will be equally distributed between alive soldiers")]
    public float ExpEqualDistributionPart = 0.33f;
    /// <summary>
    /// FormerlySerializedAs lets Unity load data saved under the name DefaultTacticalItemContainer
    /// into this field.
    /// </summary>
    [FormerlySerializedAs("DefaultTacticalItemContainer")]
    public ComponentSetDef FallDownItemContainerDef;
    public ComponentSetDef DropDownItemContainerDef;
    public SharedGameTagsDataDef SharedGameTags;
    public SharedGameFiltersDataDef SharedFiltersTags;
    public SharedTacticalSoundEventsDef SharedSoundEvents;
    public PartyDiplomacySettingsDef DiplomacySettings;
    public Material UpperFloorMaterial;
    public Material FriendlyCharactersXRayTemplateMaterial;
    [Header("AI")]
    public AISettingsDef AISettingsDef;
    [Header("UI")]
    public GlobalUIStringsDef GlobalUIStrings;
    [Header("Difficulty")]
    public DynamicDifficultySettingsDef DynamicDifficultySettings;
    public GameDifficultyLevelDef[] DifficultyLevels;
    public GameDifficultyLevelDef DefaultDifficultyLevel;
    [Header("Debug")]
    public ExplosionEffectDef DebugExplosionEffectDef;
    public StatusDef DebugStunStatusDef;
    public StatusDef DebugAlienMindControlStatusDef;
    public StatusDef DebugPoisonStatusDef;
    public StatusDef DebugFrenzyStatusDef;
    [Header("DamageKeywords")]
    public SharedDamageKeywordsDataDef SharedDamageKeywords;

    /// <summary>
    /// Looks the component up on each call, and returns null if the game object has no SharedData.
    /// </summary>
    public static SharedData GetSharedDataFromGame() => GameUtl.Game().GetComponent<SharedData>();

    private void Awake() => this.InitFactions();

    /// <summary>
    /// Runs once from Awake. A second call would append another full set, because PPFactions is
    /// never cleared.
    /// </summary>
    private void InitFactions()
    {
      DefRepository repository = GameUtl.Game().GetComponent<DefRepository>();
      foreach (PPFactionDef factionDef in this.FactionDefs)
        this.PPFactions.Add(repository.Instantiate<PPFaction>(factionDef, (GameObject) null, new Vector3?(), new Quaternion?(), false));
    }

    /// <summary>
    /// Compares defs with Unity object equality, and returns null when no faction was made from
    /// that def.
    /// </summary>
    public PPFaction GetPPFaction(PPFactionDef factionDef) => this.PPFactions.FirstOrDefault<PPFaction>((Func<PPFaction, bool>) (f => (UnityEngine.Object) f.FactionDef == (UnityEngine.Object) factionDef));

    /// <summary>
    /// Maps a uniform sample through the curve and scales it by spread. If the curve gives 0.4 at
    /// 0.8, a spread of 10 yields 4.
    /// </summary>
    public float GetSpreadFromUniform(float uniformValue, float spread) => this.ShootingSpreadTransform.Evaluate(uniformValue) * spread;

    private AnimationCurve CreateInverseCurve(AnimationCurve curve, int samplesCount)
    {
      AnimationCurve inverseCurve = new AnimationCurve();
      float step = 1f / samplesCount;
      for (int index = 0; index <= samplesCount; ++index)
      {
        float t = step * index;
        float time = curve.Evaluate(t);
        inverseCurve.AddKey(new Keyframe(time, t));
      }
      for (int index = 1; index < inverseCurve.keys.Length - 1; ++index)
        inverseCurve.SmoothTangents(index, 0.5f);
      return inverseCurve;
    }

    /// <summary>
    /// Writes only a header line with the prefix, with no field values.
    /// </summary>
    public void WriteDebugInfo(TextWriter writer, string prefix) => writer.WriteLine(prefix + "[SharedData]");
  }
}
