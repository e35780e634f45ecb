// Stand-in of Epic Online Services (Logging): the callback data its delegates name; nothing here calls them.
namespace Epic.OnlineServices.Logging
{
	public class LogMessage { }
}
