// Stand-in of Epic Online Services (Connect): the callback data its delegates name; nothing here calls them.
namespace Epic.OnlineServices.Connect
{
	public class AuthExpirationCallbackInfo { }
	public class CreateUserCallbackInfo { }
	public class LinkAccountCallbackInfo { }
	public class LoginCallbackInfo { }
	public class LoginStatusChangedCallbackInfo { }
	public class QueryExternalAccountMappingsCallbackInfo { }
}
