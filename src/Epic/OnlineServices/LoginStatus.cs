/*
 * Three login states, numbered 0 to 2, from not logged in to logged in.
 */
namespace Epic.OnlineServices
{
	public enum LoginStatus
	{
		NotLoggedIn = 0,
		UsingLocalProfile = 1,
		LoggedIn = 2
	}
}
