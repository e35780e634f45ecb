// Stand-in of Epic Online Services: the result codes its callbacks report.
namespace Epic.OnlineServices
{
	public enum Result
	{
		Success = 0,
		/// <summary>
		/// What every sign-in answers here: the stand-in reaches no service.
		/// </summary>
		NoConnection = 1
	}
}
