/*
 * Sets Wwise switches and posts Wwise events on an emitter for an audio event context. The default
 * switches go first, then the physics material, context tags, event filters, the used item's main
 * switch and the used item's tags. Which of these steps run depends on the interfaces the context
 * implements. Each category can inherit another def whose settings are applied first, so a def's
 * own settings are set later and take over the same switch group. ValidateObject walks each
 * inheritance chain to report cycles.
 */
using System;
using System.Collections.Generic;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Animations;
using Base.Eventus;
using Base.Levels;
using Base.Serialization.General;
using Base.UI;
using Base.Utils;
using Base.Utils.Maths;
using Newtonsoft.Json;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.View;
using PhoenixPoint.Tactical.View.ViewModules;

namespace PhoenixPoint.Common.Entities
{
    using Wwise = AK.Wwise;

    [Serializable]
    [Base.Defs.DontCreateDefaultDefInstance]
    [CreateAssetMenu(fileName = "SoundEventHandlerDef", menuName = "Defs/Audio/SoundEventHandler")]
    public class SoundEventHandlerDef : BaseDef, IWwiseParamSetter
    {
        /// <summary>
        /// Set first on every event, so any later switch in the same group replaces these.
        /// </summary>
        public List<Wwise.Switch> DefaultSettings;
        [Header("Materials:")]
        public SoundEventHandlerDef MaterialSettingsInherit;
        public List<MaterialToSwitch> MaterialSettings;
        [Header("Filters:")]
        public SoundEventHandlerDef FilterSettingsInherit;
        public List<FilterToSwitch> FilterSettings;
        [Header("Tags:")]
        public SoundEventHandlerDef TagSettingsInherit;
        public List<TagsToSwitch> TagSettings;
        [Header("Used Items:")]
        public bool UseItemMainSwitch;
        public SoundEventHandlerDef UsedItemTagsSettingsInherit;
        public List<TagsToSwitch> UsedItemTagsSettings;

        [Header("Ignore Env Materials on surface blender")]
        public bool CheckForSurfaceBlender;

        /// <summary>
        /// Order matters because later SetSwitch calls in the same group take over. Environment tag
        /// entries are skipped only when CheckForSurfaceBlender is set and the surface came from a
        /// surface blender.
        /// </summary>
        public void HandleAudioEvent(GameObject emitter, BaseEventContext context)
        {
            foreach (Wwise.Switch wwiseSwitch in DefaultSettings)
            {
                AKRESULT result = AkSoundEngine.SetSwitch(wwiseSwitch.GroupId, wwiseSwitch.Id, emitter);
                // A failing default switch is logged, and the loop goes on with the rest.
                if (result != AKRESULT.AK_Success) { Debug.LogError($"Setting switch resulted with error {result}, for emiter {emitter?.name}, context {context}", emitter); }
            }
            var ignoreEnvMaterials = false;
            if (context is IPhysicsMaterialProvider physicsMaterialProvider)
            {
                var surface = physicsMaterialProvider.GetSurfaceType();
                SetMaterialSwitch(surface.PhysicMaterial, emitter);
                ignoreEnvMaterials = CheckForSurfaceBlender && surface.IsSurfaceBlenderResult;
            }
            if (context is IGameTagsProvider gameTagsProvider) { SetTagSwitch(gameTagsProvider.GameTags, emitter, ignoreEnvMaterials); }
            SetFilterSwitch(context, emitter);
            if (UseItemMainSwitch) { SetUsedItemMainSwitch(context, emitter); }
            SetUsedItemTagsSwitch(context, emitter);
        }
        /// <summary>
        /// The Unity null check on the inherited def runs its settings first. Among this def's own
        /// entries, the last valid one matching the material wins: with two valid entries for the
        /// same material, only the second is set.
        /// </summary>
        private void SetMaterialSwitch(PhysicMaterial material, GameObject emitter)
        {
            if (MaterialSettingsInherit) { MaterialSettingsInherit.SetMaterialSwitch(material, emitter); }
            Wwise.Switch setSwitch = null;
            foreach (MaterialToSwitch materialToSwitch in MaterialSettings)
            {
                if (materialToSwitch.physicsMaterial != material) { continue; }
                if (materialToSwitch.switchValue.IsValid()) { setSwitch = materialToSwitch.switchValue; }
            }
            if (setSwitch != null) { SetSwitchHelper(setSwitch, emitter); }
        }
        /// <summary>
        /// Unlike materials, every matching tag sets its switch and posts its event, in list order.
        /// </summary>
        private void SetTagSwitch(GameTagsList tags, GameObject emitter, bool ignoreEnvMaterials)
        {
            if (TagSettingsInherit) { TagSettingsInherit.SetTagSwitch(tags, emitter, ignoreEnvMaterials); }
            foreach (TagsToSwitch tagToSwitch in TagSettings)
            {
                if (ignoreEnvMaterials && tagToSwitch.tag is EnvironmentTagDef) { continue; }
                if (!tags.Contains(tagToSwitch.tag)) { continue; }
                SetSwitchHelper(tagToSwitch.switchValue, emitter);
                PostEventHelper(tagToSwitch.eventValue, emitter);
            }
        }
        /// <summary>
        /// Each filter decides on its own from the context; every filter that passes sets its
        /// switch and posts its event.
        /// </summary>
        private void SetFilterSwitch(BaseEventContext context, GameObject emitter)
        {
            if (FilterSettingsInherit) { FilterSettingsInherit.SetFilterSwitch(context, emitter); }
            foreach (FilterToSwitch filterToSwitch in FilterSettings)
            {
                if (!filterToSwitch.filter.ShouldPlayEvent(context)) { continue; }
                SetSwitchHelper(filterToSwitch.switchValue, emitter);
                PostEventHelper(filterToSwitch.eventValue, emitter);
            }
        }
        /// <summary>
        /// Runs only when the context implements IUsedItemMainSwitchProvider and returns a switch.
        /// </summary>
        private void SetUsedItemMainSwitch(BaseEventContext context, GameObject emitter)
        {
            Wwise.Switch setSwitch = (context as IUsedItemMainSwitchProvider)?.GetItemMainSwitch();
            if (setSwitch != null) { SetSwitchHelper(setSwitch, emitter); }
        }
        /// <summary>
        /// The inherited def runs before the null check, but it gets the same context, so with no
        /// used item neither level acts.
        /// </summary>
        private void SetUsedItemTagsSwitch(BaseEventContext context, GameObject emitter)
        {
            if (UsedItemTagsSettingsInherit) { UsedItemTagsSettingsInherit.SetUsedItemTagsSwitch(context, emitter); }
            // Null when the context is not an IUsedItemProvider, has no used item, or the item has
            // no tags.
            GameTagsList tags = (context as IUsedItemProvider)?.GetUsedItem()?.GameTags;
            if (tags == null) { return; }
            foreach (TagsToSwitch tagToSwitch in UsedItemTagsSettings)
            {
                if (!tags.Contains(tagToSwitch.tag)) { continue; }
                SetSwitchHelper(tagToSwitch.switchValue, emitter);
                PostEventHelper(tagToSwitch.eventValue, emitter);
            }
        }
        /// <summary>
        /// An invalid switch is skipped without a log; a switch the sound engine rejects is logged.
        /// </summary>
        private static void SetSwitchHelper(Wwise.Switch switchValue, GameObject emitter)
        {
            if (!switchValue.IsValid()) { return; }
            AKRESULT result = AkSoundEngine.SetSwitch(switchValue.GroupId, switchValue.Id, emitter);
            if (result != AKRESULT.AK_Success) { Debug.LogError($"Setting switch resulted with error {result}, for emitter {emitter?.name}", emitter); }
        }
        /// <summary>
        /// An AkSpatialAudioEmitter is added to the emitter if it has none before the event is
        /// posted.
        /// </summary>
        private static void PostEventHelper(Wwise.Event eventValue, GameObject emitter)
        {
            if (!eventValue.IsValid()) { return; }
            if (emitter.transform.GetComponent<AkSpatialAudioEmitter>() == null) { emitter.transform.gameObject.AddComponent<AkSpatialAudioEmitter>(); }
            eventValue.Post(emitter);
        }

        /// <summary>
        /// Each of the four chains is followed until it ends or comes back to this def. With A
        /// inheriting B and B inheriting A, validating A steps to B and then back to A, and logs
        /// the cycle. The method returns after the first cycle it finds, so later chains go
        /// unchecked.
        /// </summary>
        public override void ValidateObject()
        {
            base.ValidateObject();
            {
                SoundEventHandlerDef defToInherit = this;
                while (defToInherit.MaterialSettingsInherit)
                {
                    defToInherit = defToInherit.MaterialSettingsInherit;
                    if (defToInherit != this) { continue; }
                    Debug.LogError(name + " - cyclic settings", this);
                    return;
                }
            }
            {
                SoundEventHandlerDef defToInherit = this;
                while (defToInherit.FilterSettingsInherit)
                {
                    defToInherit = defToInherit.FilterSettingsInherit;
                    if (defToInherit != this) { continue; }
                    Debug.LogError(name + " - cyclic settings", this);
                    return;
                }
            }
            {
                SoundEventHandlerDef defToInherit = this;
                while (defToInherit.TagSettingsInherit)
                {
                    defToInherit = defToInherit.TagSettingsInherit;
                    if (defToInherit != this) { continue; }
                    Debug.LogError(name + " - cyclic settings", this);
                    return;
                }
            }
            {
                SoundEventHandlerDef defToInherit = this;
                while (defToInherit.UsedItemTagsSettingsInherit)
                {
                    defToInherit = defToInherit.UsedItemTagsSettingsInherit;
                    if (defToInherit != this) { continue; }
                    Debug.LogError(name + " - cyclic settings", this);
                    return;
                }
            }
        }

        #region Types
        /// <summary>
        /// Maps a physics material to the switch set when the surface uses it.
        /// </summary>
        [Serializable]
        public struct MaterialToSwitch
        {
            public PhysicMaterial physicsMaterial;

            public Wwise.Switch switchValue;
        }

        /// <summary>
        /// Pairs an event filter with a switch and an event; each is used only when valid.
        /// </summary>
        [Serializable]
        public struct FilterToSwitch
        {
            public BaseEventFilterDef filter;

            public Wwise.Switch switchValue;

            public Wwise.Event eventValue;
        }

        /// <summary>
        /// Pairs a game tag with a switch and an event. These entries serve both the context tag
        /// settings and the used item tag settings.
        /// </summary>
        [Serializable]
        public struct TagsToSwitch
        {
            public GameTagDef tag;

            public Wwise.Switch switchValue;

            public Wwise.Event eventValue;
        }

        /// <summary>
        /// Implemented by event contexts that supply their used item's main switch, which is read
        /// only when UseItemMainSwitch is set.
        /// </summary>
        public interface IUsedItemMainSwitchProvider
        {
            Wwise.Switch GetItemMainSwitch();
        }
        #endregion
    }
}
