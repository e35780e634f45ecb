/*
 * Shows a cone ability's area as a scaled ground marker with an optional spotlight. The override
 * builds a cone from the cursor endpoints, using the origin range as height and the targets range
 * as radius. It then hands the cone to the cone overload, which picks a valid or invalid marker
 * type from the def, registers the marker in the hover-selection group and positions, scales and
 * rotates it. The last context is kept so StopDrawing can clear that group.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Base.Utils.Maths;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.View;
using UnityEngine;

namespace PhoenixPoint.Tactical.UI.Abilities {
  public class ConeAbilitySceneViewElement : SceneViewElement {
    public ConeAbilitySceneViewElementDef ConeAbilitySceneViewElementDef {
      get { return (ConeAbilitySceneViewElementDef)BaseDef; }
    }

    public override bool DrawHoverMarker(TacticalViewContext context, Vector3 to, Vector3 from,
      TacticalAbilityTarget target) {
      _cone.Tip = from;
      _cone.Forward = to - from;
      _cone.Height = Ability.OriginTargetData.Range;
      _cone.Radius = Ability.TargetsTargetData.Range;
      if (target != null) {
        target.Cone = _cone;
        return DrawHoverMarker(context, target);
      }

      // With no target, the shared _cone field is passed explicitly because there is nowhere to
      // store it.
      return DrawHoverMarker(context, target, _cone);
    }

    public bool DrawHoverMarker(TacticalViewContext context, TacticalAbilityTarget target,
      Cone? coneParam = default) {
      var groundMarkerType = GetHoverMarkerType(target);
      if (groundMarkerType == GroundMarkerType.None) {
        return false;
      }

      // A target's own cone takes precedence over coneParam, and a target without a cone makes the
      // call return false.
      var cone = target != null ? target.Cone : coneParam;
      if (cone == null) {
        return false;
      }

      // The marker is rebuilt only when it is missing or its type changed, so repeated hovers
      // reuse one object.
      if (HoverMarker == null || HoverMarker.Type != groundMarkerType) {
        HoverMarker = new GroundMarker(groundMarkerType);
      }

      _context = context;
      _context.View.Markers.SetGroundMarkers(GroundMarkerGroup.HoverSelection, HoverMarker);
      var height = cone.Value.Height;
      var radius = cone.Value.Radius;
      // Full apex angle in degrees: twice atan(radius/height), where 57.29578 converts radians to
      // degrees. For radius 5 and height 5 this gives 45 × 2 = 90.
      var spotAngle = Mathf.Atan(radius / height) * 57.29578f * 2f;
      // An infinite height or radius leaves that axis's scale at zero instead of an infinite
      // value.
      var localScale = Vector3.zero;
      if (!float.IsInfinity(height)) {
        localScale.z = height;
      }

      if (!float.IsInfinity(radius)) {
        localScale.x = radius * 2f;
        localScale.y = radius * 2f;
      }

      var visualObject = HoverMarker.VisualObject;
      visualObject.transform.position = cone.Value.Tip;
      visualObject.transform.localScale = localScale;
      visualObject.transform.rotation = Quaternion.LookRotation(cone.Value.Forward);
      var spotLight = visualObject.GetComponentInChildren<Light>();
      if (spotLight != null) {
        // The light reaches 10% past the cone's height, so a height of 10 gives a range of 11.
        spotLight.range = height + height / 10f;
        spotLight.spotAngle = spotAngle;
      }

      return true;
    }

    protected override void DrawLineToCursor(TacticalViewContext context, Vector3 to, Vector3 from,
      TacticalAbilityTarget target) {
      var groundMarkerType = GetLineToCursorType(target);
      if (groundMarkerType == GroundMarkerType.None) {
        return;
      }

      LineToTarget = Utils.AddParableMarker(context, groundMarkerType, from, to, 0f);
    }

    protected GroundMarkerType GetLineToCursorType(TacticalAbilityTarget target) {
      if (target != null) {
        return ConeAbilitySceneViewElementDef.LineToCursor;
      }

      return ConeAbilitySceneViewElementDef.LineToCursorInvalidTarget;
    }

    protected override GroundMarkerType GetHoverMarkerType(TacticalAbilityTarget target) {
      if (target != null) {
        return ConeAbilitySceneViewElementDef.HoverMarker;
      }

      return ConeAbilitySceneViewElementDef.HoverMarkerInvalidTarget;
    }

    public override void StopDrawing() {
      base.StopDrawing();
      var context = _context;
      // If no hover marker has been drawn yet, _context is null and nothing is cleared.
      context?.View.Markers.ClearGroundMarkers(GroundMarkerGroup.HoverSelection);
    }

    private Cone _cone;

    private TacticalViewContext _context;
  }
}
