/*
 * Wraps a SimpleWorldEventContext with a GameTagsList that is fixed at construction and exposed
 * read-only, so tag-based filters can read it.
 */
using Base.Eventus;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Tactical.Eventus.Contexts
{
  public class GameTagsWorldEventContext : SimpleWorldEventContext, IGameTagsProvider
  {
    public GameTagsWorldEventContext(object sender, Transform targetTransform, GameTagsList tags) : base(sender, targetTransform)
    {
      this.GameTags = tags;
    }

    public GameTagsList GameTags { get; }
  }
}
