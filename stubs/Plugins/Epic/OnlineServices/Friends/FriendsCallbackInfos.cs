// Stand-in of Epic Online Services (Friends): the callback data its delegates name; nothing here calls them.
namespace Epic.OnlineServices.Friends
{
	public class AcceptInviteCallbackInfo { }
	public class DeleteFriendCallbackInfo { }
	public class OnFriendsUpdateInfo { }
	public class QueryFriendsCallbackInfo { }
	public class RejectInviteCallbackInfo { }
	public class SendInviteCallbackInfo { }
}
