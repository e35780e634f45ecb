/*
 * These definitions choose which prefab to show for a character body part, hair, facial hair, head
 * or uniform piece, based on the game tags of the actor asking. Each skin def's GetVisuals uses
 * the provider's tags (race, hair, uniform, face or facial hair) to pick one binding entry, then
 * usually hands the final choice to HumanBodyPartVariant.GetPrefab. That method picks among four
 * addressable references by the shared disabled tag and by gender. GetAllVariants flattens every
 * prefab that resolves, and ValidateObject checks for bindings with no tag set. The file ends with
 * small tag definition types used elsewhere for tagging.
 */
namespace PhoenixPoint.Common.Entities.Items.SkinData
{
    // Namespace: PhoenixPoint.Common.Entities.Items.SkinData
    [System.Serializable]public struct HumanBodyPartVariant
    {
        // Fields
        [UnityEngine.HeaderAttribute("Male")] public UnityEngine.AddressableAssets.AssetReferenceGameObject MaleNormal;
        /// <summary>
        /// Chosen when the provider carries the shared disabled tag. It also stands in for a female
        /// disabled actor when FemaleDisabled resolves to null.
        /// </summary>
        public UnityEngine.AddressableAssets.AssetReferenceGameObject MaleDisabled;
        /// <summary>
        /// The female references are optional. GetPrefab falls back to the male counterpart of the
        /// same state whenever the female prefab resolves to null.
        /// </summary>
        [UnityEngine.HeaderAttribute("Female")] public UnityEngine.AddressableAssets.AssetReferenceGameObject FemaleNormal;
        public UnityEngine.AddressableAssets.AssetReferenceGameObject FemaleDisabled;

        // Properties
        public UnityEngine.GameObject MaleNormalPrefab
        {
            // Each access calls GetPrefabAsset again, and nothing is cached in this struct. A
            // single GetPrefab call can therefore resolve the same reference up to twice.
            get { return PhoenixPoint.Common.Entities.Addons.AddonSkinDataBase.GetPrefabAsset(MaleNormal); }
        }
        public UnityEngine.GameObject MaleDisabledPrefab
        {
            get { return PhoenixPoint.Common.Entities.Addons.AddonSkinDataBase.GetPrefabAsset(MaleDisabled); }
        }
        public UnityEngine.GameObject FemaleNormalPrefab
        {
            get { return PhoenixPoint.Common.Entities.Addons.AddonSkinDataBase.GetPrefabAsset(FemaleNormal); }
        }
        public UnityEngine.GameObject FemaleDisabledPrefab
        {
            get { return PhoenixPoint.Common.Entities.Addons.AddonSkinDataBase.GetPrefabAsset(FemaleDisabled); }
        }

        // Methods

        internal System.Collections.Generic.IEnumerable<UnityEngine.GameObject> GetAllVariants()
        {
            // The references are read through ReflectionHelper.GetVariableValues instead of naming
            // the four fields. Because this is a struct, the cast to object boxes a copy, so the
            // helper works on that copy.
            foreach (UnityEngine.AddressableAssets.AssetReferenceGameObject reference in Base.Utils.ReflectionHelper.GetVariableValues<UnityEngine.AddressableAssets.AssetReferenceGameObject>((object)this))
            {
                UnityEngine.GameObject prefab = PhoenixPoint.Common.Entities.Addons.AddonSkinDataBase.GetPrefabAsset(reference);
                // A UnityEngine.Object converted to bool is false when it is null or destroyed.
                // References that don't resolve are skipped, so this yields between zero and four
                // prefabs.
                if (prefab)
                {
                    yield return prefab;
                }
            }
        }

        public UnityEngine.GameObject GetPrefab(PhoenixPoint.Common.Entities.GameTags.IGameTagsProvider tagsProvider)
        {
            // prefab stays null until a branch fills it. The check below reuses that null as the
            // signal that the disabled lookup found nothing.
            UnityEngine.GameObject prefab = null;
            PhoenixPoint.Common.Entities.GameTags.GameTagDef disabledTag = PhoenixPoint.Common.Core.CommonHelpers.GetSharedGameTags().DisabledTag;
            // Only the first gender tag on the provider is used. What IsMale decides when no
            // gender tag exists is left to CommonHelpers.
            bool isMale = PhoenixPoint.Common.Core.CommonHelpers.IsMale(tagsProvider.GameTags.FirstOrDefault<PhoenixPoint.Common.Entities.GameTagsTypes.GenderTagDef>());
            if (tagsProvider.GameTags.Contains(disabledTag))
            {
                // For a disabled actor, a male gets MaleDisabled. A female gets FemaleDisabled if
                // it resolves, else MaleDisabled. For example, a disabled female whose
                // FemaleDisabled is unset gets MaleDisabledPrefab here.
                prefab = isMale || FemaleDisabledPrefab == null ? MaleDisabledPrefab : FemaleDisabledPrefab;
            }
            // This runs for actors that are not disabled, and also when the disabled choice
            // resolved to null. For example, a disabled female with both disabled references unset
            // falls through to FemaleNormal, or to MaleNormal if that is unset too. The result is
            // null only if every reference the path touches is unresolved.
            if (prefab == null)
            {
                prefab = isMale || FemaleNormalPrefab == null ? MaleNormalPrefab : FemaleNormalPrefab;
            }
            return prefab;
        }

        /// <summary>
        /// All four references are checked, present or not, and skinData is passed along so
        /// AssetsManager can attribute any missing asset to the owning def.
        /// </summary>
        public void ValidateMissingPrefabAsset(PhoenixPoint.Common.Entities.Addons.AddonSkinDataBase skinData)
        {
            Base.Assets.AssetsManager.ValidateMissingAsset(MaleNormal, skinData);
            Base.Assets.AssetsManager.ValidateMissingAsset(MaleDisabled, skinData);
            Base.Assets.AssetsManager.ValidateMissingAsset(FemaleNormal, skinData);
            Base.Assets.AssetsManager.ValidateMissingAsset(FemaleDisabled, skinData);
        }
    }
}
namespace PhoenixPoint.Common.Entities.Items.SkinData
{
    // Namespace: PhoenixPoint.Common.Entities.Items.SkinData
    [Base.Defs.DontCreateDefaultDefInstanceAttribute]
    [UnityEngine.CreateAssetMenuAttribute(fileName = "HumanoidBodyPartSkinDataDef", menuName = "Defs/Characters/HumanoidBodyPartSkinDataDef")]
    public class HumanoidBodyPartSkinDataDef : PhoenixPoint.Common.Entities.Addons.AddonSkinDataBase
    {
        // Fields
        public HumanoidBodyPartSkinDataDef.VariantBind[] Variants;

        // Methods

        public override System.Collections.Generic.IEnumerable<UnityEngine.GameObject> GetAllVariants()
        {
            // Prefabs are yielded in array order, each variant contributing whatever its
            // HumanBodyPartVariant resolves, so duplicates across variants are yielded more than
            // once.
            foreach (HumanoidBodyPartSkinDataDef.VariantBind variant in Variants)
            {
                // VariantBind and HumanBodyPartVariant are structs, so data is a copy and the
                // iterator reads the references from that copy.
                HumanBodyPartVariant data = variant.Data;
                foreach (UnityEngine.GameObject prefab in data.GetAllVariants())
                {
                    yield return prefab;
                }
            }
        }

        /// <summary>
        /// An empty Variants array is logged and returns null. Otherwise the first entry whose Race
        /// tag the provider carries is used, and entry 0 serves as the default when no race
        /// matches.
        /// </summary>
        public override UnityEngine.GameObject GetVisuals(PhoenixPoint.Common.Entities.GameTags.IGameTagsProvider tagsProvider)
        {
            if (Variants.Length == 0)
            {
                UnityEngine.Debug.LogError("No variants supplied at skin data " + base.name, this);
                return null;
            }
            // The predicate is tested in array order. If an actor carries two race tags that both
            // appear, the earlier entry in Variants wins.
            int index = Base.Global.FindIndex<HumanoidBodyPartSkinDataDef.VariantBind>(Variants, v => tagsProvider.GameTags.Contains(v.Race));
            // With no match, index is -1 and Variants[0] is used. For example, with entries for
            // two races and a provider carrying neither, the first entry's variant decides the
            // prefab.
            HumanoidBodyPartSkinDataDef.VariantBind variant = index == -1 ? Variants[0] : Variants[index];
            UnityEngine.GameObject prefab = variant.Data.GetPrefab(tagsProvider);
            // A null here means the chosen variant's gender and disabled fallbacks all resolved to
            // nothing. The error is logged but null is still returned to the caller.
            if (prefab == null)
            {
                UnityEngine.Debug.LogError(string.Format("{0} could not match prefab for {1} and there is no default one! Processed tags: {2}", base.name, tagsProvider, tagsProvider.GameTags), this);
            }
            return prefab;
        }

        /// <summary>
        /// The base checks run first. The loop then stops at the first entry with no Race, so at
        /// most one missing-race error is logged per validation.
        /// </summary>
        public override void ValidateObject()
        {
            base.ValidateObject();
            foreach (HumanoidBodyPartSkinDataDef.VariantBind variant in Variants)
            {
                if (variant.Race == null)
                {
                    UnityEngine.Debug.LogError("No race specified for body part skin data " + base.name + ".", this);
                    return;
                }
            }
        }

        public HumanoidBodyPartSkinDataDef() { }

        [System.Serializable]
        public struct VariantBind
        {
            /// <summary>
            /// Matched against the provider's tags in GetVisuals, and it must be set or
            /// ValidateObject reports the def.
            /// </summary>
            public PhoenixPoint.Common.Entities.GameTagsTypes.RaceTagDef Race;
            public HumanBodyPartVariant Data;
        }
    }
}
namespace PhoenixPoint.Common.Entities.Items.SkinData
{
    // Namespace: PhoenixPoint.Common.Entities.Items.SkinData
    [Base.Defs.DontCreateDefaultDefInstanceAttribute]
    [UnityEngine.CreateAssetMenuAttribute(fileName = "HumanoidFacialHairSkinDataDef", menuName = "Defs/Characters/HumanoidFacialHairSkinDataDef")]
    public class HumanoidFacialHairSkinDataDef : PhoenixPoint.Common.Entities.Addons.AddonSkinDataBase
    {
        // Fields
        public HumanBodyPartVariant FallbackData;
        /// <summary>
        /// Lookup is nested three deep: facial hair tag, then race tag, then face tag, ending in a
        /// HumanBodyPartVariant. FallbackData is used whenever any level finds no match.
        /// </summary>
        public System.Collections.Generic.List<HumanoidFacialHairSkinDataDef.FacialHairByTagVariantBind> Variants;

        // Methods

        public override System.Collections.Generic.IEnumerable<UnityEngine.GameObject> GetAllVariants()
        {
            // The nested prefabs come first in list order at every level. FallbackData's prefabs
            // come last, so the fallback is always part of the enumeration.
            foreach (HumanoidFacialHairSkinDataDef.FacialHairByTagVariantBind tagBind in Variants)
            {
                foreach (HumanoidFacialHairSkinDataDef.FacialHairByFaceTagVariantBind raceBind in tagBind.Data)
                {
                    foreach (HumanoidFacialHairSkinDataDef.FacialHairByFaceVariantBind faceBind in raceBind.Data)
                    {
                        HumanBodyPartVariant data = faceBind.Data;
                        foreach (UnityEngine.GameObject prefab in data.GetAllVariants())
                        {
                            yield return prefab;
                        }
                    }
                }
            }
            // Yielded even when Variants is empty, because GetVisuals can return fallback prefabs
            // whenever a tag level does not match.
            foreach (UnityEngine.GameObject prefab in FallbackData.GetAllVariants())
            {
                yield return prefab;
            }
        }

        public override UnityEngine.GameObject GetVisuals(PhoenixPoint.Common.Entities.GameTags.IGameTagsProvider tagsProvider)
        {
            // Only an empty Variants list returns null outright. Every later miss returns
            // FallbackData's prefab instead.
            if (!System.Linq.Enumerable.Any(Variants))
            {
                UnityEngine.Debug.LogError("No variants supplied at skin data " + base.name, this);
                return null;
            }
            UnityEngine.GameObject prefab = null;
            // Each level reads only the first tag of its type from the provider. Unlike the other
            // defs, a miss never defaults to entry 0 and goes straight to FallbackData.
            PhoenixPoint.Common.Entities.GameTagsTypes.FacialHairTagDef facialHairTag = tagsProvider.GameTags.FirstOrDefault<PhoenixPoint.Common.Entities.GameTagsTypes.FacialHairTagDef>();
            // An actor with no facial hair tag at all gets FallbackData's choice without any error
            // being logged.
            if (facialHairTag == null)
            {
                return FallbackData.GetPrefab(tagsProvider);
            }
            // The list is searched front to back comparing tag defs with ==, so if two entries
            // share a facial hair tag, only the first is ever reached.
            int tagIndex = Variants.FindIndex(v => facialHairTag == v.FacialHairTag);
            if (tagIndex < 0)
            {
                return FallbackData.GetPrefab(tagsProvider);
            }
            HumanoidFacialHairSkinDataDef.FacialHairByTagVariantBind tagBind = Variants[tagIndex];
            // The race level repeats the pattern: with no race tag, or a race absent from this
            // facial hair entry, the result is FallbackData's prefab.
            PhoenixPoint.Common.Entities.GameTagsTypes.RaceTagDef raceTag = tagsProvider.GameTags.FirstOrDefault<PhoenixPoint.Common.Entities.GameTagsTypes.RaceTagDef>();
            if (raceTag == null)
            {
                return FallbackData.GetPrefab(tagsProvider);
            }
            int raceIndex = tagBind.Data.FindIndex(v => raceTag == v.RaceTag);
            if (raceIndex < 0)
            {
                return FallbackData.GetPrefab(tagsProvider);
            }
            HumanoidFacialHairSkinDataDef.FacialHairByFaceTagVariantBind raceBind = tagBind.Data[raceIndex];
            // The face level works the same way. For example, an actor whose facial hair and race
            // match but whose face tag has no entry gets FallbackData's prefab for its gender and
            // disabled state.
            PhoenixPoint.Common.Entities.GameTagsTypes.FaceTagDef faceTag = tagsProvider.GameTags.FirstOrDefault<PhoenixPoint.Common.Entities.GameTagsTypes.FaceTagDef>();
            if (faceTag == null)
            {
                return FallbackData.GetPrefab(tagsProvider);
            }
            int faceIndex = raceBind.Data.FindIndex(v => faceTag == v.FaceTag);
            if (faceIndex < 0)
            {
                return FallbackData.GetPrefab(tagsProvider);
            }
            HumanoidFacialHairSkinDataDef.FacialHairByFaceVariantBind faceBind = raceBind.Data[faceIndex];
            // Reaching here means all three tags matched. The matched variant still applies the
            // disabled and gender choice through GetPrefab.
            prefab = faceBind.Data.GetPrefab(tagsProvider);
            if (prefab == null)
            {
                // This is the only tag path that logs. Even then the caller receives
                // FallbackData's prefab, which may itself be null if the fallback references are
                // unset.
                UnityEngine.Debug.LogError(string.Format("{0} could not match prefab for {1} and there is no default one! Processed tags: {2}", base.name, tagsProvider, tagsProvider.GameTags), this);
                return FallbackData.GetPrefab(tagsProvider);
            }
            return prefab;
        }

        /// <summary>
        /// The nested tags are checked depth-first. Validation returns at the first missing tag at
        /// any level, so later entries go unchecked until that one is filled in.
        /// </summary>
        public override void ValidateObject()
        {
            base.ValidateObject();
            foreach (HumanoidFacialHairSkinDataDef.FacialHairByTagVariantBind tagBind in Variants)
            {
                if (tagBind.FacialHairTag == null)
                {
                    UnityEngine.Debug.LogError("No FacialHairTag specified for body part skin data " + base.name + ".", this);
                    return;
                }
                foreach (HumanoidFacialHairSkinDataDef.FacialHairByFaceTagVariantBind raceBind in tagBind.Data)
                {
                    if (raceBind.RaceTag == null)
                    {
                        UnityEngine.Debug.LogError(string.Format("No RaceTag specified for body part skin data {0} FacialHairTag:{1}.", base.name, tagBind.FacialHairTag), this);
                        return;
                    }
                    foreach (HumanoidFacialHairSkinDataDef.FacialHairByFaceVariantBind faceBind in raceBind.Data)
                    {
                        if (faceBind.FaceTag == null)
                        {
                            UnityEngine.Debug.LogError(string.Format("No FaceTag specified for body part skin data {0} FacialHairTag:{1} RaceTag:{2}.", base.name, tagBind.FacialHairTag, raceBind.RaceTag), this);
                            return;
                        }
                    }
                }
            }
        }

        public HumanoidFacialHairSkinDataDef() { }

        [System.Serializable]
        public struct FacialHairByFaceTagVariantBind
        {
            /// <summary>
            /// Matched against the provider's first RaceTagDef within the enclosing facial hair
            /// entry.
            /// </summary>
            public PhoenixPoint.Common.Entities.GameTagsTypes.RaceTagDef RaceTag;
            /// <summary>
            /// Face entries for this race, searched in order by FaceTag.
            /// </summary>
            public System.Collections.Generic.List<HumanoidFacialHairSkinDataDef.FacialHairByFaceVariantBind> Data;
        }

        [System.Serializable]
        public struct FacialHairByFaceVariantBind
        {
            /// <summary>
            /// Compared with the provider's first FaceTagDef. It must be non-null to pass
            /// ValidateObject.
            /// </summary>
            public PhoenixPoint.Common.Entities.GameTagsTypes.FaceTagDef FaceTag;
            public HumanBodyPartVariant Data;
        }

        [System.Serializable]
        public struct FacialHairByTagVariantBind
        {
            /// <summary>
            /// Top-level key, compared with the provider's first FacialHairTagDef.
            /// </summary>
            public PhoenixPoint.Common.Entities.GameTagsTypes.FacialHairTagDef FacialHairTag;
            public System.Collections.Generic.List<HumanoidFacialHairSkinDataDef.FacialHairByFaceTagVariantBind> Data;
        }
    }
}
namespace PhoenixPoint.Common.Entities.Items.SkinData
{
    // Namespace: PhoenixPoint.Common.Entities.Items.SkinData
    [Base.Defs.DontCreateDefaultDefInstanceAttribute]
    [UnityEngine.CreateAssetMenuAttribute(fileName = "HumanoidHairSkinDataDef", menuName = "Defs/Characters/HumanoidHairSkinDataDef")]
    public class HumanoidHairSkinDataDef : PhoenixPoint.Common.Entities.Addons.AddonSkinDataBase
    {
        // Fields
        public HumanoidHairSkinDataDef.VariantBind[] Variants;

        // Methods

        public override System.Collections.Generic.IEnumerable<UnityEngine.GameObject> GetAllVariants()
        {
            // Each hair entry's resolved prefabs are yielded in array order.
            foreach (HumanoidHairSkinDataDef.VariantBind variant in Variants)
            {
                HumanBodyPartVariant data = variant.Data;
                foreach (UnityEngine.GameObject prefab in data.GetAllVariants())
                {
                    yield return prefab;
                }
            }
        }

        public override UnityEngine.GameObject GetVisuals(PhoenixPoint.Common.Entities.GameTags.IGameTagsProvider tagsProvider)
        {
            if (Variants.Length == 0)
            {
                UnityEngine.Debug.LogError("No variants supplied at skin data " + base.name, this);
                return null;
            }
            // The first entry whose HairTag the provider carries is chosen. With no match, entry 0
            // acts as the default hair.
            int index = Base.Global.FindIndex<HumanoidHairSkinDataDef.VariantBind>(Variants, v => tagsProvider.GameTags.Contains(v.HairTag));
            HumanoidHairSkinDataDef.VariantBind variant = index == -1 ? Variants[0] : Variants[index];
            // Gender and disabled state are then resolved inside the chosen entry's variant.
            UnityEngine.GameObject prefab = variant.Data.GetPrefab(tagsProvider);
            if (prefab == null)
            {
                UnityEngine.Debug.LogError(string.Format("{0} could not match prefab for {1} and there is no default one! Processed tags: {2}", base.name, tagsProvider, tagsProvider.GameTags), this);
            }
            return prefab;
        }

        /// <summary>
        /// The check stops at the first entry missing its HairTag.
        /// </summary>
        public override void ValidateObject()
        {
            base.ValidateObject();
            foreach (HumanoidHairSkinDataDef.VariantBind variant in Variants)
            {
                if (variant.HairTag == null)
                {
                    UnityEngine.Debug.LogError("No hair specified for body part skin data " + base.name + ".", this);
                    return;
                }
            }
        }

        public HumanoidHairSkinDataDef() { }

        [System.Serializable]
        public struct VariantBind
        {
            public PhoenixPoint.Common.Entities.GameTagsTypes.HairTagDef HairTag;
            public HumanBodyPartVariant Data;
        }
    }
}
namespace PhoenixPoint.Common.Entities.Items.SkinData
{
    // Namespace: PhoenixPoint.Common.Entities.Items.SkinData
    [Base.Defs.DontCreateDefaultDefInstanceAttribute]
    [UnityEngine.CreateAssetMenuAttribute(fileName = "HumanoidHeadSkinDataDef", menuName = "Defs/Characters/HumanoidHeadSkinDataDef")]
    public class HumanoidHeadSkinDataDef : PhoenixPoint.Common.Entities.Addons.AddonSkinDataBase
    {
        // Fields
        public HumanoidHeadSkinDataDef.VariantBind[] Variants;

        // Methods

        public override System.Collections.Generic.IEnumerable<UnityEngine.GameObject> GetAllVariants()
        {
            // Every face of every race entry is walked, so the result covers the full race-by-face
            // grid of resolved prefabs.
            foreach (HumanoidHeadSkinDataDef.VariantBind variant in Variants)
            {
                foreach (HumanoidHeadSkinDataDef.FaceBind face in variant.Faces)
                {
                    HumanBodyPartVariant data = face.Data;
                    foreach (UnityEngine.GameObject prefab in data.GetAllVariants())
                    {
                        yield return prefab;
                    }
                }
            }
        }

        /// <summary>
        /// Selection is two-level, race then face, and each level defaults to its first entry when
        /// nothing matches.
        /// </summary>
        public override UnityEngine.GameObject GetVisuals(PhoenixPoint.Common.Entities.GameTags.IGameTagsProvider tagsProvider)
        {
            if (Variants.Length == 0)
            {
                UnityEngine.Debug.LogError("No variants supplied at skin data " + base.name, this);
                return null;
            }
            int raceIndex = Base.Global.FindIndex<HumanoidHeadSkinDataDef.VariantBind>(Variants, v => tagsProvider.GameTags.Contains(v.Race));
            // With no matching race, Variants[0] supplies the faces list.
            HumanoidHeadSkinDataDef.VariantBind variant = raceIndex == -1 ? Variants[0] : Variants[raceIndex];
            // Faces is searched within the chosen race only. A face tag that exists only under
            // another race does not count.
            int faceIndex = Base.Global.FindIndex<HumanoidHeadSkinDataDef.FaceBind>(variant.Faces, f => tagsProvider.GameTags.Contains(f.Face));
            // Faces[0] is read without a length check, so every race entry that can be chosen
            // needs at least one FaceBind. For example, a provider matching Variants[1] but none
            // of its faces gets Variants[1].Faces[0].
            HumanoidHeadSkinDataDef.FaceBind face = faceIndex == -1 ? variant.Faces[0] : variant.Faces[faceIndex];
            UnityEngine.GameObject prefab = face.Data.GetPrefab(tagsProvider);
            if (prefab == null)
            {
                UnityEngine.Debug.LogError(string.Format("{0} could not match prefab for {1} and there is no default one! Processed tags: {2}", base.name, tagsProvider, tagsProvider.GameTags), this);
            }
            return prefab;
        }

        /// <summary>
        /// Only the race tags are checked here. Face entries with no Face tag pass validation and
        /// can only be reached as the index-0 default.
        /// </summary>
        public override void ValidateObject()
        {
            base.ValidateObject();
            foreach (HumanoidHeadSkinDataDef.VariantBind variant in Variants)
            {
                if (variant.Race == null)
                {
                    UnityEngine.Debug.LogError("No race specified for body part skin data " + base.name + ".", this);
                    return;
                }
            }
        }

        public HumanoidHeadSkinDataDef() { }

        [System.Serializable]
        public struct FaceBind
        {
            /// <summary>
            /// Matched against the provider's tags, with the first FaceBind of the list serving as
            /// the default.
            /// </summary>
            public PhoenixPoint.Common.Entities.GameTagsTypes.FaceTagDef Face;
            public HumanBodyPartVariant Data;
        }

        [System.Serializable]
        public struct VariantBind
        {
            /// <summary>
            /// Race key for this entry, and the entry holding its list of faces.
            /// </summary>
            public PhoenixPoint.Common.Entities.GameTagsTypes.RaceTagDef Race;
            public HumanoidHeadSkinDataDef.FaceBind[] Faces;
        }
    }
}
namespace PhoenixPoint.Common.Entities.Items.SkinData
{
    // Namespace: PhoenixPoint.Common.Entities.Items.SkinData
    [Base.Defs.DontCreateDefaultDefInstanceAttribute]
    [UnityEngine.CreateAssetMenuAttribute(fileName = "SimpleBodyPartSkinDataDef", menuName = "Defs/Characters/SimpleBodyPartSkinDataDef")]
    public class SimpleBodyPartSkinDataDef : PhoenixPoint.Common.Entities.Addons.AddonSkinDataBase
    {
        // Fields
        public UnityEngine.AddressableAssets.AssetReferenceGameObject NormalPrefab;
        public UnityEngine.AddressableAssets.AssetReferenceGameObject DisabledPrefab;

        // Methods

        public override System.Collections.Generic.IEnumerable<UnityEngine.GameObject> GetAllVariants()
        {
            // The normal prefab is yielded first and then the disabled one, each only if it
            // resolves.
            UnityEngine.GameObject prefab = PhoenixPoint.Common.Entities.Addons.AddonSkinDataBase.GetPrefabAsset(NormalPrefab);
            if (prefab)
            {
                yield return prefab;
            }
            prefab = PhoenixPoint.Common.Entities.Addons.AddonSkinDataBase.GetPrefabAsset(DisabledPrefab);
            if (prefab)
            {
                yield return prefab;
            }
        }

        /// <summary>
        /// No gender is considered here. The normal prefab is the starting choice, and the disabled
        /// prefab replaces it only if it resolves and the provider carries the shared disabled tag.
        /// </summary>
        public override UnityEngine.GameObject GetVisuals(PhoenixPoint.Common.Entities.GameTags.IGameTagsProvider tagsProvider)
        {
            UnityEngine.GameObject prefab = PhoenixPoint.Common.Entities.Addons.AddonSkinDataBase.GetPrefabAsset(NormalPrefab);
            PhoenixPoint.Common.Entities.GameTags.GameTagDef disabledTag = PhoenixPoint.Common.Core.CommonHelpers.GetSharedGameTags().DisabledTag;
            UnityEngine.GameObject disabledPrefab = PhoenixPoint.Common.Entities.Addons.AddonSkinDataBase.GetPrefabAsset(DisabledPrefab);
            // Both conditions are required. A disabled actor with no resolvable DisabledPrefab
            // keeps NormalPrefab.
            if (disabledPrefab && tagsProvider.GameTags.Contains(disabledTag))
            {
                prefab = disabledPrefab;
            }
            // Null reaches this check only when NormalPrefab failed to resolve and the disabled
            // swap did not happen. It is logged and still returned.
            if (prefab == null)
            {
                UnityEngine.Debug.LogError(string.Format("{0} could not match prefab for {1} and there is no default one! Processed tags: {2}", base.name, tagsProvider, tagsProvider.GameTags), this);
            }
            return prefab;
        }

        public override void ValidateObject()
        {
            // No checks beyond the base class, since this def has no tag bindings to verify.
            base.ValidateObject();
        }

        public SimpleBodyPartSkinDataDef() { }
    }
}
namespace PhoenixPoint.Common.Entities.Items.SkinData
{
    // Namespace: PhoenixPoint.Common.Entities.Items.SkinData
    [Base.Defs.DontCreateDefaultDefInstanceAttribute]
    [UnityEngine.CreateAssetMenuAttribute(fileName = "SimpleSkinDataDef", menuName = "Defs/Characters/SimpleSkinDataDef")]
    public class SimpleSkinDataDef : PhoenixPoint.Common.Entities.Addons.AddonSkinDataBase
    {
        // Fields
        public UnityEngine.AddressableAssets.AssetReferenceGameObject DefaultPrefab;

        // Methods

        public override System.Collections.Generic.IEnumerable<UnityEngine.GameObject> GetAllVariants()
        {
            // At most one prefab is yielded, and none if DefaultPrefab does not resolve.
            UnityEngine.GameObject prefab = PhoenixPoint.Common.Entities.Addons.AddonSkinDataBase.GetPrefabAsset(DefaultPrefab);
            if (prefab)
            {
                yield return prefab;
            }
        }

        public override UnityEngine.GameObject GetVisuals(PhoenixPoint.Common.Entities.GameTags.IGameTagsProvider tagsProvider)
        {
            // The same prefab is returned for every provider. A null is logged and returned as is.
            UnityEngine.GameObject prefab = PhoenixPoint.Common.Entities.Addons.AddonSkinDataBase.GetPrefabAsset(DefaultPrefab);
            if (prefab == null)
            {
                UnityEngine.Debug.LogError("No prefab specified for simple skin data " + base.name + ".", this);
            }
            return prefab;
        }

        public override void ValidateObject()
        {
            // No checks beyond the base class.
            base.ValidateObject();
        }

        public SimpleSkinDataDef() { }
    }
}
namespace PhoenixPoint.Common.Entities.Items.SkinData
{
    // Namespace: PhoenixPoint.Common.Entities.Items.SkinData
    [Base.Defs.DontCreateDefaultDefInstanceAttribute]
    [UnityEngine.CreateAssetMenuAttribute(fileName = "UniformBodyPartSkinDataDef", menuName = "Defs/Characters/UniformBodyPartSkinDataDef")]
    public class UniformBodyPartSkinDataDef : PhoenixPoint.Common.Entities.Addons.AddonSkinDataBase
    {
        // Fields
        public UniformBodyPartSkinDataDef.VariantBind[] Variants;

        // Methods

        public override System.Collections.Generic.IEnumerable<UnityEngine.GameObject> GetAllVariants()
        {
            // Each uniform entry's resolved prefabs are yielded in array order.
            foreach (UniformBodyPartSkinDataDef.VariantBind variant in Variants)
            {
                HumanBodyPartVariant data = variant.Data;
                foreach (UnityEngine.GameObject prefab in data.GetAllVariants())
                {
                    yield return prefab;
                }
            }
        }

        public override UnityEngine.GameObject GetVisuals(PhoenixPoint.Common.Entities.GameTags.IGameTagsProvider tagsProvider)
        {
            if (Variants.Length == 0)
            {
                UnityEngine.Debug.LogError("No variants supplied at skin data " + base.name, this);
                return null;
            }
            // The first entry whose Uniform tag the provider carries is chosen, and entry 0 is the
            // default when none matches.
            int index = Base.Global.FindIndex<UniformBodyPartSkinDataDef.VariantBind>(Variants, v => tagsProvider.GameTags.Contains(v.Uniform));
            UniformBodyPartSkinDataDef.VariantBind variant = index == -1 ? Variants[0] : Variants[index];
            // The chosen entry still picks between normal and disabled, and male and female,
            // through GetPrefab.
            UnityEngine.GameObject prefab = variant.Data.GetPrefab(tagsProvider);
            if (prefab == null)
            {
                UnityEngine.Debug.LogError(string.Format("{0} could not match prefab for {1} and there is no default one! Processed tags: {2}", base.name, tagsProvider, tagsProvider.GameTags), this);
            }
            return prefab;
        }

        public override void ValidateObject()
        {
            base.ValidateObject();
            // The check stops at the first entry with no Uniform tag.
            foreach (UniformBodyPartSkinDataDef.VariantBind variant in Variants)
            {
                if (variant.Uniform == null)
                {
                    UnityEngine.Debug.LogError("No uniform specified for body part skin data " + base.name + ".", this);
                    return;
                }
            }
        }

        public UniformBodyPartSkinDataDef() { }

        [System.Serializable]
        public struct VariantBind
        {
            /// <summary>
            /// Compared with the provider's tags, and it must be set for ValidateObject to pass
            /// silently.
            /// </summary>
            public PhoenixPoint.Common.Entities.GameTagsTypes.UniformTagDef Uniform;
            public HumanBodyPartVariant Data;
        }
    }
}
namespace PhoenixPoint.Common.Entities.GameTagsTypes
{
    // Namespace: PhoenixPoint.Common.Entities.GameTagsTypes
    [Base.Defs.DontCreateDefaultDefInstanceAttribute]
    [Base.Serialization.General.SerializeTypeAttribute(InheritCustomCreateFrom = typeof(Base.Defs.BaseDef))]
    [UnityEngine.CreateAssetMenuAttribute(fileName = "ActorDeploymentTagDef", menuName = "Defs/Tags/Actor Deployment Tag")]
    public class ActorDeploymentTagDef : PhoenixPoint.Common.Entities.GameTags.GameTagDef
    {
        // Methods

        public ActorDeploymentTagDef() { }
    }
}
namespace PhoenixPoint.Common.Entities.GameTagsTypes
{
    // Namespace: PhoenixPoint.Common.Entities.GameTagsTypes
    [Base.Defs.DontCreateDefaultDefInstanceAttribute]
    [Base.Serialization.General.SerializeTypeAttribute(InheritCustomCreateFrom = typeof(Base.Defs.BaseDef))]
    [UnityEngine.CreateAssetMenuAttribute(fileName = "AiBlackboardTagDef", menuName = "Defs/Tags/AI Blackboard Tag")]
    public class AiBlackboardTagDef : PhoenixPoint.Common.Entities.GameTags.GameTagDef
    {
        // Methods

        public AiBlackboardTagDef() { }
    }
}
namespace PhoenixPoint.Common.Entities.GameTagsTypes
{
    // Namespace: PhoenixPoint.Common.Entities.GameTagsTypes
    [Base.Defs.DontCreateDefaultDefInstanceAttribute]
    [Base.Serialization.General.SerializeTypeAttribute(InheritCustomCreateFrom = typeof(Base.Defs.BaseDef))]
    [UnityEngine.CreateAssetMenuAttribute(fileName = "ClassTagDef", menuName = "Defs/Tags/Class Tag")]
    public class ClassTagDef : PhoenixPoint.Common.Entities.GameTags.GameTagDef
    {
        // Properties
        public string className
        {
            // Replace removes every occurrence of the suffix text from the asset name, not only a
            // trailing one. For example, an asset named Assault_ClassTagDef yields Assault.
            get { return base.name.Replace("_ClassTagDef", ""); }
        }

        // Methods

        public ClassTagDef() { }
    }
}
namespace PhoenixPoint.Common.Entities.GameTagsTypes
{
    // Namespace: PhoenixPoint.Common.Entities.GameTagsTypes
    [Base.Defs.DontCreateDefaultDefInstanceAttribute]
    [Base.Serialization.General.SerializeTypeAttribute(InheritCustomCreateFrom = typeof(Base.Defs.BaseDef))]
    [PhoenixPoint.Common.Entities.Addons.AddonMergeGameTagsWithManager]
    public class CustomizationColorTagDef : CustomizationTagDef
    {
        // Fields
        public string ShaderParamName;

        // Methods

        public CustomizationColorTagDef() { }
    }
}
