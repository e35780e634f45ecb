/*
 * Decides whether a planar camera chases a moving unit. It takes the base chase parameters and
 * drops them to null when an ability's actor is shown below a set visibility state. It also keeps
 * the chase from ending at once when the camera before it is not planar.
 */
using Base.Cameras;
using Base.Cameras.CameraNodes;
using Base.Cameras.ExecutionNodes;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels;
namespace PhoenixPoint.Tactical.Cameras.CameraNodes
{
    public class MovementChasingPlanarCamDef : PlanarCamDef
  {
    /// <summary>
    /// Threshold compared in KnownState enum order; lower shown modes get no chase.
    /// </summary>
    public KnownState ShownModeToChase = KnownState.Located;

    public override CameraChaseParams GetChaseParams(
      CameraDirectorParams directorParams,
      CamDefExecutionDef currentNode)
    {
      CameraChaseParams chaseParams = base.GetChaseParams(directorParams, currentNode);
      if (directorParams is TacAbilityDirectorParams)
      {
        TacticalActor actor = ((TacCamDirectorParams) directorParams).Actor;
        if ((UnityEngine.Object) actor != (UnityEngine.Object) null && actor.TacticalActorViewBase.ShownMode < this.ShownModeToChase)
          return (CameraChaseParams) null;
      }
      if ((UnityEngine.Object) currentNode != (UnityEngine.Object) null && !(currentNode.Camera is PlanarCamDef))
        chaseParams.EndChaseIfInstant = false;
      return chaseParams;
    }
  }
}
