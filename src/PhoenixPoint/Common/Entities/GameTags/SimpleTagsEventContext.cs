/*
 * Event context that carries a tag list for tag-based filters, built either from a tags provider
 * or from a bare list.
 */
using Base.Eventus;

namespace PhoenixPoint.Common.Entities.GameTags
{
    public class SimpleTagsEventContext : BaseEventContext, IGameTagsProvider
    {
        public override object Sender
        {
            get;
        }

        public GameTagsList GameTags
        {
            get;
        }

        public SimpleTagsEventContext(IGameTagsProvider sender)
        {
            Sender = sender;
            GameTags = sender.GameTags;
        }

        /// <summary>
        /// Sender stays null when the context is built from a list alone.
        /// </summary>
        public SimpleTagsEventContext(GameTagsList tags)
        {
            GameTags = tags;
        }
    }
}
