/*
 * Serializable pairing of a faction definition with its display colour, editable in the inspector.
 */
using PhoenixPoint.Common.Core;
using UnityEngine;

namespace PhoenixPoint.Tactical.View
{
    [System.Serializable]
    public class FactionColor
    {
        public PPFactionDef FactionDef;
        public Color Color;
    }
}
