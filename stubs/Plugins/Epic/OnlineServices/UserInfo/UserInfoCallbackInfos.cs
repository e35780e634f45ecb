// Stand-in of Epic Online Services (UserInfo): the callback data its delegates name; nothing here calls them.
namespace Epic.OnlineServices.UserInfo
{
	public class QueryUserInfoByDisplayNameCallbackInfo { }
	public class QueryUserInfoCallbackInfo { }
}
