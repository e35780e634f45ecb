/*
 * Shows one body part in the status panel: its localized name, an enabled or disabled look, hit
 * point and armour bars, and a row of status icons. The bars are drawn through the shared
 * UIModuleCharacterStatus.SetValueBar helper. The icons are CharacterStatusStatusRowController
 * copies held in a ListControl, which is created on first use and refilled on each SetData call.
 */
using PhoenixPoint.Tactical.View.ViewModules;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewControllers
{
    public class CharacterStatusBodyPartRowController : MonoBehaviour
    {
        public Text Name;
        public GameObject EnabledObject;
        public GameObject DisabledObject;
        public Text HitPoints;
        public ValueBarElement HitPointsBar;
        public Text Armour;
        public MaskValueBarElement ArmourBar;
        public GameObject ArmourGroup;
        public Transform StatusesContainer;
        public CharacterStatusStatusRowController StatusPrototype;

        private ListControl _statusIconsList;

        public void SetData(UIModuleCharacterStatus.CharacterData.BodyPartData bodyPart)
        {
            Name.text = bodyPart.Name.Localize();
            EnabledObject.SetActive(!bodyPart.Disabled);
            DisabledObject.SetActive(bodyPart.Disabled);
            UIModuleCharacterStatus.SetValueBar(bodyPart.HitPoints, HitPointsBar, HitPoints);
            // A Limit of zero means the part has no armour, so the whole armour group is hidden
            // instead of drawing an empty bar.
            if (bodyPart.Armour.Limit != 0)
            {
                ArmourGroup.SetActive(true);
                UIModuleCharacterStatus.SetValueBar(bodyPart.Armour, ArmourBar, Armour);
            }
            else
            {
                ArmourGroup.SetActive(false);
            }
            // The list is created once, on the first call, and reused afterwards.
            if (_statusIconsList == null)
            {
                _statusIconsList = new ListControl(StatusesContainer, StatusPrototype);
            }
            // Clear hides the prototype row and destroys earlier copies, so rows from a previous
            // call do not stay next to the new statuses.
            _statusIconsList.Clear();
            foreach (var status in bodyPart.Statuses)
            {
                _statusIconsList.AddRow<CharacterStatusStatusRowController>().SetData(status);
            }
        }
    }
}
