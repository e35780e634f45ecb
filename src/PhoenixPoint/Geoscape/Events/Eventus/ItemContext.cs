/*
 * Event context built around an item def. It gives event code the selected actor, the viewer
 * faction and the item's tags through the provider interfaces.
 */
using Base.Eventus;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Geoscape.Levels;
namespace PhoenixPoint.Geoscape.Events.Eventus
{
	public class ItemContext : BaseEventContext, ICommonActorProvider, IFactionProvider, IGameTagsProvider
	{
		public ItemDef SenderItem;
		private ICommonActor _selectedActor;
		private GeoFaction _viewerFaction;
		public override object Sender => SenderItem;
		/// <summary>
		/// Tags come from SenderItem, which is also what the context reports as its sender.
		/// </summary>
		public GameTagsList GameTags => SenderItem.Tags;

		public ItemContext(ICommonActor selectedActor, GeoFaction viewerFaction, ItemDef senderItem = null)
		{
			_selectedActor = selectedActor;
			_viewerFaction = viewerFaction;
			SenderItem = senderItem;
		}
		public GeoFaction GetFaction()
		{
			return _viewerFaction;
		}

		public ICommonActor GetCommonActor()
		{
			return _selectedActor;
		}
	}
}
