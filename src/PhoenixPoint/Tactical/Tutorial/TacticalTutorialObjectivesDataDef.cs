/*
 * Def asset holding the localized texts for the tactical tutorial's objectives. There is one text
 * field for each action the player is asked to do, such as selecting, moving and shooting, using
 * abilities, turning the camera, ending the turn and opening screens.
 */
using Base.Defs;
using Base.UI;
using UnityEngine;

namespace PhoenixPoint.Tactical.Tutorial
{
    public class TacticalTutorialObjectivesDataDef : BaseDef
    {
        public LocalizedTextBind SelectAnActor;

        public LocalizedTextBind MoveAnActor;

        public LocalizedTextBind ShootAnActor;

        public LocalizedTextBind ShootAnActorWithFreeAim;

        public LocalizedTextBind ThrowGrenade;

        public LocalizedTextBind UseStandByAbility;

        public LocalizedTextBind UseJetJumpAbility;

        public LocalizedTextBind UseOverwatchAbility;

        public LocalizedTextBind HealAnActor;

        public LocalizedTextBind RotateTheCamera;

        public LocalizedTextBind EndYourTurn;

        public LocalizedTextBind OpenInventory;

        public LocalizedTextBind OpenCharacterInfo;

        public LocalizedTextBind SelectMedkit;

        public LocalizedTextBind SelectGrenade;
    }
}
