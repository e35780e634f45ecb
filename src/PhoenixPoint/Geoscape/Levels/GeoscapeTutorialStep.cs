/*
 * Serializable tutorial step that holds its type, texts and images, and exposes a Phoenixpedia
 * entry ID built from its step type.
 */
using System;
using Base.UI;
using PhoenixPoint.Common.Core;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Levels
{
  [Serializable]
  public class GeoscapeTutorialStep : IPhoenixpediaEntrySource
  {
    [NonSerialized]
    private string _phoenixpediaID;

    public GeoscapeTutorialStepType StepType;
    public LocalizedTextBind Title;
    public LocalizedTextBind Description;
    public LocalizedTextBind ObjectiveTitle;
    public Sprite Image;
    public Sprite PhoenixpediaImage;
    public LocalizedImageBind LocalizedImage;
    public LocalizedImageBind LocalizedPhoenixpediaImage;

    /// <summary>
    /// Built on first use, for example "GS_Tutorial_" followed by the enum name. Because the cache
    /// is not serialized, it is rebuilt from StepType after loading.
    /// </summary>
    string IPhoenixpediaEntrySource.PhoenixpediaEntryID =>
      this._phoenixpediaID ?? (this._phoenixpediaID =
        string.Format("GS_Tutorial_{0}", (object) this.StepType));
  }
}
