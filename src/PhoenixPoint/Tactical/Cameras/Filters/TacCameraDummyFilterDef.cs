/*
 * Returns the configured FilterValue for every state and ignores the state; the label reads
 * "Always True" or "Always False".
 */
using Base.Cameras;
using Base.Cameras.Filters;
using UnityEngine;
namespace PhoenixPoint.Tactical.Cameras.Filters
{
  public class TacCameraDummyFilterDef : CameraFilterDef, INode
  {
    public bool FilterValue = true;

    public override bool Filter(CameraDirectorState state) => this.FilterValue;

    public string GetName() => "Always " + this.FilterValue.ToString();
  }
}
