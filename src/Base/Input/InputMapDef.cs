/*
 * Unity asset holding all input actions and the dead zone InputController uses for keys without a
 * positive override.
 */
using System.Linq;
using Base.Defs;
using UnityEngine;

namespace Base.Input
{
    [CreateAssetMenu(fileName = "InputMapDef", menuName = "Defs/Input/InputMapDef")]
    public class InputMapDef : BaseDef
    {
        public float AxisDeadZone = 0.3f;
        public InputAction[] Actions;

        public InputAction GetAction(string name)
        {
            // Exact, case-sensitive name match. Returns null when no action has that name.
            return Actions.Where(a => a.Name == name).FirstOrDefault();
        }
    }
}
