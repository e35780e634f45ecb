// Stand-in of Epic Online Services (Presence): the callback data its delegates name; nothing here calls them.
namespace Epic.OnlineServices.Presence
{
	public class PresenceChangedCallbackInfo { }
	public class QueryPresenceCallbackInfo { }
	public class SetPresenceCallbackInfo { }
}
