/*
 * Produces the world points a tactical action camera should frame. TacActionCamFocusDef walks its
 * FocusData entries in order and concatenates the points each one yields from the director
 * parameters, and GetMidPoint averages them. Each entry picks the acting actor or the target and
 * turns it into a position, one root aim point or all aim points. It can then snap the results to
 * the grid in X and Z.
 */
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Base.Cameras;
using Base.Utils.Maths;
namespace PhoenixPoint.Tactical.Cameras
{
  [CreateAssetMenu(fileName = "TacActionCamFocusDef", menuName = "Defs/Cameras/TacActionCamFocus")]
  public class TacActionCamFocusDef : ActionCamFocusDef
  {
    public TacActionCamFocusData[] FocusData;

    public override List<Vector3> GetAllPoints(CameraDirectorParams directorParams)
    {
      List<Vector3> points = new List<Vector3>();
      // A director parameters object of any other type makes this cast throw InvalidCastException.
      TacCamDirectorParams tacDirectorParams = (TacCamDirectorParams) directorParams;
      foreach (TacActionCamFocusData focus in this.FocusData)
        points.AddRange((IEnumerable<Vector3>) focus.GetFocusPoints(tacDirectorParams));
      return points;
    }

    public override Vector3 GetMidPoint(CameraDirectorParams directorParams)
    {
      List<Vector3> allPoints = this.GetAllPoints(directorParams);
      Vector3 sum = Vector3.zero;
      foreach (Vector3 point in allPoints)
        sum += point;
      // A plain average: points (0,0,0) and (2,0,4) give (1,0,2). With no points, both sum and
      // count are zero and every component comes out NaN.
      return sum / (float) allPoints.Count;
    }
  }

    [System.Serializable]
    public class TacActionCamFocusData
    {
        public DirectorParamsTransform FocusTarget;
        public FocusType FocusOn;
        public bool AlignToGrid;

        public List<Vector3> GetFocusPoints(TacCamDirectorParams tacDirectorParams)
        {
            List<Vector3> points = new List<Vector3>();

            // FocusTarget values other than Origin and Target add no points.
            switch (this.FocusTarget)
            {
                case DirectorParamsTransform.Origin:
                    points.AddRange((IEnumerable<Vector3>)this.GetActorPoints(tacDirectorParams.Actor));
                    break;
                // Target prefers the target actor's points, then falls back to the raw target
                // position, and yields nothing when that position is NaN.
                case DirectorParamsTransform.Target:
                    if ((UnityEngine.Object)tacDirectorParams.TargetActor != (UnityEngine.Object)null)
                    {
                        points.AddRange((IEnumerable<Vector3>)this.GetActorPoints(tacDirectorParams.TargetActor));
                        break;
                    }
                    if (!Utl.IsNaN(tacDirectorParams.TargetPosition))
                    {
                        points.Add(tacDirectorParams.TargetPosition);
                        break;
                    }
                    break;
            }
            // Snapping runs after collection, so it applies to actor points and the plain target
            // position alike.
            if (this.AlignToGrid)
            {
                for (int index = 0; index < points.Count; ++index)
                    points[index] = TacticalMap.SnapXZToGrid(points[index]);
            }
            return points;
        }

        private List<Vector3> GetActorPoints(TacticalActorBase actor)
        {
            List<Vector3> points = new List<Vector3>();
            // FocusOn values other than the three listed leave the list empty.
            switch (this.FocusOn)
            {
                case FocusType.Position:
                    points.Add(actor.Pos);
                    break;
                case FocusType.RootAimPoint:
                    Transform rootAimPoint = actor.GetAimPoint();
                    // A missing aim point is logged and the actor then adds no point.
                    if ((UnityEngine.Object)rootAimPoint == (UnityEngine.Object)null)
                        Debug.LogError((object)string.Format("No aimpoint for actor {0}", (object)actor), (UnityEngine.Object)actor);
                    else
                        points.Add(rootAimPoint.position);
                    break;
                case FocusType.AllAimPoints:
                    // Adds one point per aim transform, in the order GetAimPoints returns them.
                    points.AddRange(actor.GetAimPoints().Select<Transform, Vector3>((Func<Transform, Vector3>)(aimPoint => aimPoint.position)));
                    break;
            }
            return points;
        }
    }
}
