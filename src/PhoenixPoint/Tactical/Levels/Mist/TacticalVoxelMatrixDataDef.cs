/*
 * A Unity data asset for the tactical voxel system that gathers mist, goo and fire settings. It
 * holds the blob prefab, the faction that owns the mist, and three tag lists that sort actors into
 * immune, benefiting and harmed groups. It also references status and damage defs and keeps
 * numeric tuning values. The FormerlySerializedAs attributes let assets saved under older field
 * names load into the renamed fields.
 */
using Base.Defs;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;
using UnityEngine.Serialization;

namespace PhoenixPoint.Tactical.Levels.Mist
{
    [CreateAssetMenu(fileName = "TacticalVoxelMatrixDataDef", menuName = "Defs/Levels/Mist/TacticalVoxelMatrixDataDef")]
    [DontCreateDefaultDefInstance]
    public class TacticalVoxelMatrixDataDef : BaseDef
    {
        public GameObject BlobPrefab;
        /// <summary>
        /// Without this attribute, assets that stored the value under OwnerFactionDef would load
        /// this field as empty after the rename.
        /// </summary>
        [FormerlySerializedAs("OwnerFactionDef")]
        public TacticalFactionDef MistOwnerFactionDef;

        [Header("Mist immunity")]
        [Tooltip("GameTags that are immune to the mist and receive no benefits or detriments")]
        [FormerlySerializedAs("ImmunityTags")]
        public GameTagsList MistImmunityTags;
        [Header("Mist benefits")]
        [Tooltip("GameTags (races, classes, factions, etc) that receive benefits when standing in the mist")]
        [FormerlySerializedAs("PositivelyAffectedTags")]
        public GameTagsList MistPositivelyAffectedTags;
        [Header("Mist detriments")]
        [Tooltip("GameTags (races, classes, factions, etc) that are affected when standing in the mist")]
        [FormerlySerializedAs("NegativelyAffectedTags")]
        public GameTagsList MistNegativelyAffectedTags;
        public DamageMultiplierStatusDef MistEffectsResistanceDef;

        [Header("==== GOO ====")]
        [Tooltip("Required for resistance and vulnerability")]
        public DamageTypeBaseEffectDef GooDamageTypeDef;
        public GooedStatusDef GooStatusDef;
        /// <summary>
        /// Has no initializer, so a new asset starts at 0 turns until a value is set.
        /// </summary>
        public int GooNumberOfTurnsToDecay;

        [Header("==== FIRE ====")]
        [Tooltip("Required for resistance and vulnerability")]
        public DamageTypeBaseEffectDef FireDamageTypeDef;
        public DamageEffectDef FireDamageEffectDef;
        public FireStatusDef FireStatusDef;

        [Header("==== COMMON ====")]
        public int VerticalBlobsPerFloor = 4;

        [Header("==== MIST ====")]
        [Tooltip("Maximum number of voxels for a single blob entity.")]
        [FormerlySerializedAs("MaxHeightInBlobs")]
        public int MaxMistHeightInBlobs = 4;
        [FormerlySerializedAs("MaxEntitySizeInBlobs")]
        public int MaxMistEntitySizeInBlobs = 400;
        [Tooltip("Actors with positive tags will recover WP when starting their turn in the mist")]
        [FormerlySerializedAs("RecoverWillPointsValue")]
        public int MistRecoverWillPointsValue = 1;
        [Tooltip("Actors with negative tags will have their WP reduced when starting their turn in the mist")]
        [FormerlySerializedAs("ReduceWillPointsValue")]
        public int MistReduceWillPointsValue = 1;

        /// <summary>
        /// Plain floats with defaults of 2 and 10; this class applies no limits to either value.
        /// </summary>
        public float FireDamageDecrement = 2;
        public float FireDamageMultiplier = 10;
    }
}
