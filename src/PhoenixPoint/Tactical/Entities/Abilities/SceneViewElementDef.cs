using Base.Defs;
using PhoenixPoint.Tactical.UI;
using PhoenixPoint.Tactical.View;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    /// <summary>
    /// Which ground markers an ability's scene view element draws; None draws no marker of that kind.
    /// Markers of an ability marked DisplayOnlyOnHoverAndSelection show only while it is hovered or
    /// selected.
    /// </summary>
    [CreateAssetMenu(fileName = "SceneViewElementDef", menuName = "Defs/UI/SceneViewElementDef")]
    [DefTarget(typeof(SceneViewElement))]
    public class SceneViewElementDef : BaseDef
    {
        public GroundMarkerType TargetPositionMarker;
        public GroundMarkerType HoverMarker;
        public GroundMarkerType MovementPositionMarker;
        public GroundMarkerType LineToCursor;
        public GroundMarkerType SelectedTargetMarker;
        public bool DrawCoverAtHoverMarker;
        public bool DisplayOnlyOnHoverAndSelection;
    }
}
