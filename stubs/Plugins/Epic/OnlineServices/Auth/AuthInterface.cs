// Stand-in of Epic Online Services' sign-in (Auth) interface: it answers as a service that cannot
// be reached, so no account ever signs in.
using Epic.OnlineServices.Platform;

namespace Epic.OnlineServices.Auth
{
	public sealed class AuthInterface
	{
		private readonly PlatformInterface _platform;

		internal AuthInterface(PlatformInterface platform)
		{
			_platform = platform;
		}

		public void Login(LoginOptions options, object clientData, OnLoginCallback completionDelegate)
		{
			// Options are ignored: every login reports NoConnection at the next Tick, where the
			// real SDK tries the credentials.
			var info = new LoginCallbackInfo { ResultCode = Result.NoConnection, ClientData = clientData };
			_platform.Queue(() => completionDelegate?.Invoke(info));
		}
	}

	public class Credentials
	{
		public string Id { get; set; }
		public string Token { get; set; }
		public LoginCredentialType Type { get; set; }
	}

	public class LoginOptions
	{
		public Credentials Credentials { get; set; }
	}

	public class LoginCallbackInfo
	{
		public Result ResultCode { get; set; }
		public object ClientData { get; set; }
		public EpicAccountId LocalUserId { get; set; }
	}

	public class CreateDeviceAuthCallbackInfo { }
	public class DeleteDeviceAuthCallbackInfo { }
	public class LoginStatusChangedCallbackInfo { }
	public class LogoutCallbackInfo { }
	public class VerifyUserAuthCallbackInfo { }
}
