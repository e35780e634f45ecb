// Stand-in of Epic Online Services (Sessions): the callback data its delegates name; nothing here calls them.
namespace Epic.OnlineServices.Sessions
{
	public class DestroySessionCallbackInfo { }
	public class EndSessionCallbackInfo { }
	public class JoinSessionCallbackInfo { }
	public class RegisterPlayersCallbackInfo { }
	public class SendInviteCallbackInfo { }
	public class SessionInviteReceivedCallbackInfo { }
	public class StartSessionCallbackInfo { }
	public class UnregisterPlayersCallbackInfo { }
	public class UpdateSessionCallbackInfo { }
	public class SessionSearchFindCallbackInfo { }
}
