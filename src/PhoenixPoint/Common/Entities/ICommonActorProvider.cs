/*
 * Hands out the ICommonActor behind an object on request.
 */
namespace PhoenixPoint.Common.Entities
{
	public interface ICommonActorProvider
	{
		ICommonActor GetCommonActor();
	}
}
