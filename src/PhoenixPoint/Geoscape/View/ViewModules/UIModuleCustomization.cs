/*
 * Edits a soldier's appearance and voice through a set of customization sections. OnNewCharacter
 * binds each section to a tag list from the shared human customization data, the character's
 * current tag and a Change handler. Each handler writes the chosen tag into the CharacterIdentity
 * and then goes through ChangeCustomization, which raises OnCustomizationChanged. While
 * OnNewCharacter or Randomize set many sections at once, _postponeRebuilding holds those events
 * back, and a single event is raised at the end. A mutated head disables the head-related
 * sections, and female sex disables the beard section. A real voice change can also play a bark.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AK.Wwise;
using Base;
using Base.Core;
using Base.Defs;
using Base.Eventus;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsSharedData;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Eventus;
using PhoenixPoint.Tactical.Eventus.Contexts;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
    public class UIModuleCustomization : UIModuleBehavior
    {
        public void Init(GeoscapeViewContext context, UIModuleActorCycle actorCycleModule)
        {
            // Removing before adding keeps exactly one Randomize handler on the button, even if
            // Init runs more than once.
            this.RandomizeButton.PointerClicked -= this.Randomize;
            this.RandomizeButton.PointerClicked += this.Randomize;
        }

        /// <summary>
        /// Raised once per user edit, and once at the end of OnNewCharacter and of Randomize.
        /// </summary>
        public event Action OnCustomizationChanged;

        public void OnNewCharacter(GeoCharacter newCharacter, Transform charTransform)
        {
            // While set, any change handler run during section setup does not raise
            // OnCustomizationChanged. A single event is raised at the end instead.
            this._postponeRebuilding = true;
            this._characterIdentity = newCharacter.Identity;
            // The shared tag data is fetched from the DefRepository on the first character only
            // and cached for later ones.
            if (this._humanCustomization == null)
            {
                DefRepository defRepository = GameUtl.GameComponent<DefRepository>();
                this._sharedGameTags = defRepository.GetComponent<SharedData>().SharedGameTags;
                this._humanCustomization = defRepository.GetComponent<SharedData>().SharedGameTags.HumanCustomization;
            }
            // Checked before any section is set up. A mutated head also makes the hide-helmet
            // toggle non-interactive.
            this._hasMutatedHead = this.IsSoldierHeadMutated(newCharacter);
            this.HideHelmetToggle.interactable = !this._hasMutatedHead;
            this.InitSexCustomization();
            // Only human race tags are offered. The race section is set up but kept hidden.
            IEnumerable<RaceTagDef> races = from r in this._humanCustomization.RaceTags
            where r.IsHuman
            select r;
            this.RaceCustomization.Init(races, this._characterIdentity.RaceTag, new Action<CustomizationTagDef>(this.ChangeRace));
            this.RaceCustomization.gameObject.SetActive(false);
            // With a mutated head, the face, hair, beard, hair colour, eye colour and voice
            // sections are disabled with NotAvailableText, and the helmet toggle is forced off.
            // The armour sections below are still set up.
            if (this._hasMutatedHead)
            {
                this.HeadCustomization.SetEnabled(false, this.NotAvailableText);
                this.HairCustomization.SetEnabled(false, this.NotAvailableText);
                this.BeardCustomization.SetEnabled(false, this.NotAvailableText);
                this.HairColorCustomization.SetEnabled(false, this.NotAvailableText);
                this.EyeColorCustomization.SetEnabled(false, this.NotAvailableText);
                this.VoiceCustomization.SetEnabled(false, this.NotAvailableText);
                this.HideHelmetToggle.isOn = false;
            }
            else
            {
                this.InitFaceCustomization();
                this.HairCustomization.Init(this._humanCustomization.HairTags, this._characterIdentity.HairTag, new Action<CustomizationTagDef>(this.ChangeHair));
                this.BeardCustomization.Init(this._humanCustomization.FacialHairTags, this._characterIdentity.FacialHairTag, new Action<CustomizationTagDef>(this.ChangeFacialHair));
                // _femaleTag is filled by InitSexCustomization, so this check relies on that call
                // running first.
                if (this._characterIdentity.SexTag == this._femaleTag)
                {
                    this.BeardCustomization.SetEnabled(false, this.NotAvailableText);
                }
                this.HairColorCustomization.Init(this._humanCustomization.HairColorTags, this._characterIdentity.HairColorTag, new Action<CustomizationTagDef>(this.ChangeHairColor));
                this.EyeColorCustomization.Init(this._humanCustomization.EyeColorTags, this._characterIdentity.EyeColorTag, new Action<CustomizationTagDef>(this.ChangeEyeColor));
                this.VoiceCustomization.Init(this._humanCustomization.VoiceProfileTags, this._characterIdentity.VoiceProfileTag, new Action<CustomizationTagDef>(this.ChangeVoice));
            }
            this.ArmorColorCustomization.Init(this._humanCustomization.ArmorColorTags, this._characterIdentity.PrimaryColorTag, new Action<CustomizationTagDef>(this.ChangePrimaryColor));
            this.ArmorColorCustomizationSecondary.Init(this._humanCustomization.ArmorSecondaryColorTags, this._characterIdentity.SecondaryColorTag, new Action<CustomizationTagDef>(this.ChangeSecondaryColor));
            this.PatternCustomization.Init(this._humanCustomization.ArmorPatternsTags, this._characterIdentity.PatternTag, new Action<CustomizationTagDef>(this.ChangePattern));
            // Kept as the sound position for voice barks in ChangeVoice.
            this._charTransform = charTransform;
            this._postponeRebuilding = false;
            Action onCustomizationChanged = this.OnCustomizationChanged;
            if (onCustomizationChanged == null)
            {
                return;
            }
            onCustomizationChanged();
        }

        /// <summary>
        /// The head counts as mutated when an armour item carries AnuMutationTag and requires an
        /// item slot named "Head". A mutation item bound only to other slots does not count.
        /// </summary>
        private bool IsSoldierHeadMutated(GeoCharacter newCharacter)
        {
            foreach (GeoItem geoItem in newCharacter.ArmourItems)
            {
                if (geoItem.ItemDef.Tags.Contains(this._sharedGameTags.AnuMutationTag))
                {
                    foreach (AddonDef.RequiredSlotBind requiredSlotBind in geoItem.ItemDef.RequiredSlotBinds)
                    {
                        ItemSlotDef itemSlotDef = requiredSlotBind.RequiredSlot as ItemSlotDef;
                        if (itemSlotDef != null && itemSlotDef.SlotName == "Head")
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private void InitSexCustomization()
        {
            // A Sex value other than Male or Female gives null. The sex section is then hidden and
            // _femaleTag is not set here.
            GenderTagDef sexTag = this.GetSexTag();
            if (sexTag == null)
            {
                this.SexCustomization.gameObject.SetActive(false);
                return;
            }
            if (this._femaleTag == null)
            {
                this._femaleTag = this._sharedGameTags.Genders.FemaleTag;
            }
            List<CustomizationTagDef> allowedTags = new List<CustomizationTagDef>
            {
                this._sharedGameTags.Genders.MaleTag,
                this._sharedGameTags.Genders.FemaleTag
            };
            this.SexCustomization.Init(allowedTags, sexTag, new Action<CustomizationTagDef>(this.ChangeSex));
        }

        private void InitFaceCustomization()
        {
            this.HeadCustomization.Init(this._humanCustomization.FaceTags, this._characterIdentity.FaceTag, new Action<CustomizationTagDef>(this.ChangeFace));
            this.HeadCustomization.Supersection = this.RaceCustomization;
        }

        private void ChangeCustomization(CustomizationTagDef newTag)
        {
            // Returns early during batch updates, so OnNewCharacter and Randomize raise only their
            // own final event.
            if (this._postponeRebuilding)
            {
                return;
            }
            Action onCustomizationChanged = this.OnCustomizationChanged;
            if (onCustomizationChanged == null)
            {
                return;
            }
            onCustomizationChanged();
        }

        private void ChangeRace(CustomizationTagDef newTag)
        {
            // ChangeRace does not call ChangeCustomization, so a race change on its own raises no
            // event.
            this._characterIdentity.RaceTag = (newTag as RaceTagDef);
        }

        private void ChangeFace(CustomizationTagDef newTag)
        {
            // The as casts store null if a section hands over a tag of a different type.
            this._characterIdentity.FaceTag = (newTag as FaceTagDef);
            this.ChangeCustomization(newTag);
        }

        private void ChangeHair(CustomizationTagDef newTag)
        {
            this._characterIdentity.HairTag = (newTag as HairTagDef);
            this.ChangeCustomization(newTag);
        }

        private void ChangeFacialHair(CustomizationTagDef newTag)
        {
            this._characterIdentity.FacialHairTag = (newTag as FacialHairTagDef);
            this.ChangeCustomization(newTag);
        }

        private void ChangeHairColor(CustomizationTagDef newTag)
        {
            this._characterIdentity.HairColorTag = (newTag as CustomizationColorTagDef);
            this.ChangeCustomization(newTag);
        }

        private void ChangeEyeColor(CustomizationTagDef newTag)
        {
            this._characterIdentity.EyeColorTag = (newTag as CustomizationColorTagDef);
            this.ChangeCustomization(newTag);
        }

        private void ChangePrimaryColor(CustomizationTagDef newTag)
        {
            this._characterIdentity.PrimaryColorTag = (newTag as CustomizationColorTagDef);
            this.ChangeCustomization(newTag);
        }

        private void ChangeSecondaryColor(CustomizationTagDef newTag)
        {
            this._characterIdentity.SecondaryColorTag = (newTag as CustomizationColorTagDef);
            this.ChangeCustomization(newTag);
        }

        private void ChangePattern(CustomizationTagDef newTag)
        {
            this._characterIdentity.PatternTag = (newTag as CustomizationPatternTagDef);
            this.ChangeCustomization(newTag);
        }

        private void ChangeSex(CustomizationTagDef newTag)
        {
            // Choosing female disables the beard section. Choosing male re-enables it only when
            // the head is not mutated, because mutated heads keep it disabled.
            if (newTag == this._femaleTag)
            {
                this.BeardCustomization.SetEnabled(false, this.NotAvailableText);
                this._characterIdentity.Sex = GeoCharacterSex.Female;
            }
            else
            {
                if (!this._hasMutatedHead)
                {
                    this.BeardCustomization.SetEnabled(true, null);
                }
                this._characterIdentity.Sex = GeoCharacterSex.Male;
            }
            this.ChangeCustomization(newTag);
        }

        private void ChangeVoice(CustomizationTagDef newTag)
        {
            VoiceProfileTagDef voiceProfileTagDef = newTag as VoiceProfileTagDef;
            // True only when the voice tag actually differs from the stored one. Reselecting the
            // same voice therefore plays nothing.
            bool result = this._characterIdentity.VoiceProfileTag != voiceProfileTagDef;
            this._characterIdentity.VoiceProfileTag = voiceProfileTagDef;
            this.ChangeCustomization(newTag);
            // The bark is skipped during batch updates and when the voice did not change.
            if (!result || this._postponeRebuilding)
            {
                return;
            }
            // BarkSoundBankLoaded is set from outside this class. The bark plays only once it is
            // true.
            if (this.BarkSoundBankLoaded)
            {
                // The event context carries the new voice tag together with the current sex tag.
                GameTagsList gameTagsList = new GameTagsList();
                gameTagsList.Add(newTag);
                gameTagsList.Add(this.GetSexTag());
                GameTagsWorldEventContext context = new GameTagsWorldEventContext(this, this._charTransform, gameTagsList);
                GameUtl.Game().GetComponent<EventusManager>().PlayEventDirect(this.VoiceChangedEventDef, context);
            }
        }

        private GenderTagDef GetSexTag()
        {
            switch (this._characterIdentity.Sex)
            {
                case GeoCharacterSex.Male:
                    return this._sharedGameTags.Genders.MaleTag;
                case GeoCharacterSex.Female:
                    return this._sharedGameTags.Genders.FemaleTag;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Randomizes every section, including the hidden race section. Sex is not randomized.
        /// Events are held back until the end, then one OnCustomizationChanged is raised.
        /// </summary>
        private void Randomize()
        {
            this._postponeRebuilding = true;
            this.RaceCustomization.Randomize();
            this.HeadCustomization.Randomize();
            this.HairCustomization.Randomize();
            this.BeardCustomization.Randomize();
            this.HairColorCustomization.Randomize();
            this.EyeColorCustomization.Randomize();
            this.VoiceCustomization.Randomize();
            this.ArmorColorCustomization.Randomize();
            this.ArmorColorCustomizationSecondary.Randomize();
            this.PatternCustomization.Randomize();
            this._postponeRebuilding = false;
            Action onCustomizationChanged = this.OnCustomizationChanged;
            if (onCustomizationChanged == null)
            {
                return;
            }
            onCustomizationChanged();
        }

        [Header("Unity binds:")]
        [LinkableUIAsset]
        public Toggle HideHelmetToggle;

        [LinkableUIAsset]
        public UIModuleCustomizationSection SexCustomization;

        [LinkableUIAsset]
        public UIModuleCustomizationSection RaceCustomization;

        [LinkableUIAsset]
        public UIModuleCustomizationSection HeadCustomization;

        [LinkableUIAsset]
        public UIModuleCustomizationSection HairCustomization;

        [LinkableUIAsset]
        public UIModuleCustomizationSection BeardCustomization;

        [LinkableUIAsset]
        public UIModuleCustomizationSection HairColorCustomization;

        [LinkableUIAsset]
        public UIModuleCustomizationSection EyeColorCustomization;

        [LinkableUIAsset]
        public UIModuleCustomizationSection VoiceCustomization;

        [LinkableUIAsset]
        public UIModuleCustomizationSection ArmorColorCustomization;

        [LinkableUIAsset]
        public UIModuleCustomizationSection ArmorColorCustomizationSecondary;

        [LinkableUIAsset]
        public UIModuleCustomizationSection PatternCustomization;

        [LinkableUIAsset]
        public PhoenixGeneralButton RandomizeButton;

        [LinkableUIAsset]
        public PhoenixGeneralButton BackButton;

        [Header("Audio:")]
        public TacticalEventDef VoiceChangedEventDef;

        public Bank BarkBank;

        /// <summary>
        /// Not saved with the component, so it starts false each session until other code sets it.
        /// </summary>
        [NonSerialized]
        public bool BarkSoundBankLoaded;

        [Header("Translations:")]
        public LocalizedTextBind NotAvailableText;

        /// <summary>
        /// The identity of the character currently being edited. Every Change handler writes into
        /// it directly.
        /// </summary>
        private CharacterIdentity _characterIdentity;

        private SharedGameTagsDataDef _sharedGameTags;

        private HumanCustomizationDef _humanCustomization;

        /// <summary>
        /// Cached by InitSexCustomization. It is compared against selected tags to tell female from
        /// male.
        /// </summary>
        private CustomizationTagDef _femaleTag;

        private Transform _charTransform;

        /// <summary>
        /// True while OnNewCharacter or Randomize update many sections at once.
        /// </summary>
        private bool _postponeRebuilding;

        /// <summary>
        /// Set per character in OnNewCharacter. ChangeSex reads it so the beard section stays
        /// disabled on mutated heads.
        /// </summary>
        private bool _hasMutatedHead;
    }
}
