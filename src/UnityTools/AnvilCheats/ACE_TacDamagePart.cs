/*
 * Builds one numeric argument for each body slot of the selected tactical actor, for the "damage"
 * command. With no actor selected the list is empty.
 */
using System.Collections.Generic;
using Base.Utils.GameConsole;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.View;

namespace UnityTools.AnvilCheats
{
    public class ACE_TacDamagePart : IAdvancedCheatEntry
    {
        public string MenuItem => "Tactical/Damage";
        public string ConsoleCommand => "damage";

        public bool KeepArgumentsOpen => false;

        public List<AnvilCheatArgument> GetArguments()
        {
            List<AnvilCheatArgument> cheatArguments = new List<AnvilCheatArgument>();

            var actor = TacticalView.TryGetActorInSelection();
            if (actor == null)
            {
                return cheatArguments;
            }

            foreach (ItemSlot itemSlot in actor.BodyState.GetSlots())
            {
                // The placeholder is later swapped for the entered number, so a slot named Torso
                // with 25 becomes "Torso 25", which is split into two tokens for the command.
                AnvilCheatArgument cheatArgument = new AnvilCheatArgument()
                {
                    ArgType = AnvilArgumentType.NumericInput,
                    Value = itemSlot.GetSlotName() + " [num]"
                };

                cheatArguments.Add(cheatArgument);
            }

            return cheatArguments;
        }
    }
}
