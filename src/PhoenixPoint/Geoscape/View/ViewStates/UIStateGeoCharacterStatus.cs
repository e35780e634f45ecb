/*
 * Shows a read-only status sheet for one GeoCharacter. EnterState subscribes to the module's close
 * event, builds a CharacterData through SetData and passes it to the status module. When entered
 * from personnel it also switches to squad bay lighting, the soldier-edit camera hint and the
 * squad bay scene, and ExitState reverts them. Closing and Cancel both return to the previous
 * state, and OnInputEvent consumes no event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.View.ViewModules;
using Base;
using Base.Core;
using Base.Input;
using Base.Entities.Statuses;
using Base.Cameras;
using Base.Defs;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
    public class UIStateGeoCharacterStatus : GeoscapeViewState
    {
        private GeoCharacter _geoCharacter;

        /// <summary>
        /// Only when this is true are lighting, the camera hint and the scene changed on entry and
        /// reverted on exit.
        /// </summary>
        private bool _enteredFromPersonnel;

        private UIModuleCharacterStatus _charStatusModule => this._geoscapeModules.CharacterStatusModule;

        public UIStateGeoCharacterStatus(GeoCharacter character, bool enteredFromPersonnel = false)
        {
            this._geoCharacter = character;
            this._enteredFromPersonnel = enteredFromPersonnel;
        }

        protected override void EnterState()
        {
            this.Context.View.MainUILayer.SetActiveState("GeoCharacterStatus");
            this.Context.View.SetInputState("GeoCharacterStatus");
            this._charStatusModule.SetInput(this.Context.Input);
            this._charStatusModule.OnClose += new Action(this.OnClose);
            this.SetData(this._geoCharacter);
            if (this._enteredFromPersonnel)
            {
                this.Context.LightingManager.SetLighting(this.Context.Level.View.EditSolderLightingSettings, null, false);
                this.Context.CameraDirector.Hint(CameraDirectorHint.GeoscapeSoldierEdit, new CameraDirectorParams
                {
                    Origin = this.Context.Level.SceneReferences.SquadBay
                });
                this.Context.Level.SceneReferences.ActivateScene(GeoSceneReferences.ActiveSceneReference.SquadBay);
            }
            Debug.Log("Geoscape UI State: GeoCharacterStatus");
        }

        protected override void ExitState()
        {
            this._charStatusModule.OnClose -= new Action(this.OnClose);
            if (this._enteredFromPersonnel)
            {
                this.Context.CameraDirector.RemoveHint(CameraDirectorHint.GeoscapeSoldierEdit);
                this.Context.LightingManager.SetLighting(this.Context.Level.View.DefaultLightingSettings, null, false);
                // The camera is turned off and straight back on after the default lighting is
                // restored.
                Behaviour camera = GameUtl.GameComponent<CameraManager>().Camera;
                camera.enabled = false;
                camera.enabled = true;
            }
            Debug.Log("Geoscape UI Exit State: GeoCharacterStatus");
        }

        /// <summary>
        /// Select does nothing here; only close and Cancel leave the state.
        /// </summary>
        protected override void OnSelect()
        {
        }

        protected override void OnCancel()
        {
            this.SwitchToPreviousState();
        }

        protected override void UpdateState()
        {
        }

        /// <summary>
        /// Returns false for every event, so this state consumes no input.
        /// </summary>
        protected override bool OnInputEvent(InputEvent ev)
        {
            return false;
        }

        /// <summary>
        /// Body parts are built from their item defs, so hit points and armour show def values with
        /// current, limit and max equal. Disabled is false, bleed is 0 and the status lists are
        /// empty.
        /// </summary>
        private void SetData(GeoCharacter character)
        {
            List<UIModuleCharacterStatus.CharacterData.BodyPartData> bodyParts = new List<UIModuleCharacterStatus.CharacterData.BodyPartData>();
            using (IEnumerator<TacticalItemDef> enumerator = character.GetBodyParts().GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    TacticalItemDef bodyPartDef = enumerator.Current;
                    UIModuleCharacterStatus.CharacterData.BodyPartData bodyPartData = new UIModuleCharacterStatus.CharacterData.BodyPartData
                    {
                        Name = bodyPartDef.GetDisplayName(),
                        HitPoints = new UIModuleCharacterStatus.CharacterData.ValueBarData
                        {
                            Current = bodyPartDef.HitPoints,
                            Limit = bodyPartDef.HitPoints,
                            Max = bodyPartDef.HitPoints,
                            Overcharge = 0f
                        },
                        Disabled = false,
                        Armour = new UIModuleCharacterStatus.CharacterData.ValueBarData
                        {
                            Current = bodyPartDef.GetCorrectedArmor(),
                            Limit = bodyPartDef.GetCorrectedArmor(),
                            Max = bodyPartDef.GetCorrectedArmor(),
                            Overcharge = 0f
                        },
                        BleedValue = 0f,
                        Statuses = new List<UIModuleCharacterStatus.CharacterData.StatusData>()
                    };
                    bodyParts.Add(bodyPartData);
                }
            }
            List<ICommonItem> armour = (from e in character.ArmourItems.OfType<ICommonItem>()
                                       select e).ToList<ICommonItem>();
            // Distinct lists each ability def once even if the character has it from several
            // sources; EquipmentName is left null.
            IEnumerable<TacticalAbilityDef> abilityDefs = from e in character.GetTacticalAbilities().Distinct<TacticalAbilityDef>()
                                                         select e;
            List<UIModuleCharacterStatus.CharacterData.AbilityData> abilities = new List<UIModuleCharacterStatus.CharacterData.AbilityData>();
            using (IEnumerator<TacticalAbilityDef> enumerator = abilityDefs.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    TacticalAbilityDef abilityDef = enumerator.Current;
                    UIModuleCharacterStatus.CharacterData.AbilityData abilityData = new UIModuleCharacterStatus.CharacterData.AbilityData
                    {
                        Name = abilityDef.ViewElementDef.DisplayName1,
                        EquipmentName = null,
                        Icon = abilityDef.ViewElementDef.SmallIcon,
                        LocalizedDescription = abilityDef.ViewElementDef.GetInterpolatedDescription(abilityDef)
                    };
                    abilities.Add(abilityData);
                }
            }
            // Level is 0 when the character has no level progression. Accuracy and stealth are
            // multiplied by 100 for percent display, for example 0.7 becomes 70.
            UIModuleCharacterStatus.CharacterData data = new UIModuleCharacterStatus.CharacterData
            {
                Name = character.DisplayName,
                Class = character.ClassViewElementDefs,
                Level = (((character.LevelProgression != null) ? character.LevelProgression.Level : 0)),
                HitPoints = this.GetHitPoints(character),
                WillPoints = this.GetWillPoints(character),
                ActionPoints = this.GetActionPoints(character),
                Statuses = new List<UIModuleCharacterStatus.CharacterData.StatusData>(),
                Perception = (float)character.CharacterStats.Perception.Value,
                AccuracyPerc = (float)character.CharacterStats.Accuracy.Value * 100f,
                StealthPerc = (float)character.CharacterStats.Stealth.Value * 100f,
                Armour = armour,
                Equipment = character.EquipmentItems.ToList<ICommonItem>(),
                BodyParts = bodyParts,
                Abilities = abilities,
                Tags = character.GameTags
            };
            this._charStatusModule.SetData(data);
        }

        /// <summary>
        /// Max and Limit are both the health maximum, so the bar has no reserved section and no
        /// overcharge.
        /// </summary>
        private UIModuleCharacterStatus.CharacterData.ValueBarData GetHitPoints(GeoCharacter character)
        {
            return new UIModuleCharacterStatus.CharacterData.ValueBarData
            {
                Max = (float)character.Health.Max,
                Limit = (float)character.Health.Max,
                Current = (float)character.Health.Value,
                Overcharge = 0f
            };
        }

        /// <summary>
        /// Max comes from Willpower and Limit from the WillPoints maximum. Above the limit, Current
        /// is clamped to it and Overcharge holds the full value. For example: WillPoints max 20,
        /// value 24, Willpower max 25 gives Max 25, Limit 20, Current 20, Overcharge 24.
        /// </summary>
        private UIModuleCharacterStatus.CharacterData.ValueBarData GetWillPoints(GeoCharacter character)
        {
            StatusStat willPoints = character.CharacterStats.WillPoints;
            StatusStat willpower = character.CharacterStats.Willpower;
            float willValue = (float)willPoints.Value;
            bool overcharged = willValue > (float)willPoints.Max;
            return new UIModuleCharacterStatus.CharacterData.ValueBarData
            {
                Max = (float)willpower.Max,
                Limit = (float)willPoints.Max,
                Current = (overcharged ? ((float)willPoints.Max) : willValue),
                Overcharge = (overcharged ? willValue : 0f)
            };
        }

        /// <summary>
        /// Max and Limit both come from the ActionPoints maximum, one as the stat's float and the
        /// other as its EndValue; Current is the stat converted to float.
        /// </summary>
        private UIModuleCharacterStatus.CharacterData.ValueBarData GetActionPoints(GeoCharacter character)
        {
            return new UIModuleCharacterStatus.CharacterData.ValueBarData
            {
                Max = (float)character.CharacterStats.ActionPoints.Max,
                Limit = character.CharacterStats.ActionPoints.Max.EndValue,
                Current = (float)character.CharacterStats.ActionPoints,
                Overcharge = 0f
            };
        }

        /// <summary>
        /// Close button handler, which returns to the previous state as Cancel does.
        /// </summary>
        private void OnClose()
        {
            this.SwitchToPreviousState();
        }
    }
}
