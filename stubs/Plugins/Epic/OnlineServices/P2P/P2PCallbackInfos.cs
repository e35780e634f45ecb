// Stand-in of Epic Online Services (P2P): the callback data its delegates name; nothing here calls them.
namespace Epic.OnlineServices.P2P
{
	public class OnIncomingConnectionRequestInfo { }
	public class OnQueryNATTypeCompleteInfo { }
	public class OnRemoteConnectionClosedInfo { }
}
