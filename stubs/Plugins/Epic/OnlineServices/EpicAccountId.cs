// Stand-in of Epic Online Services: the id of a signed-in Epic account.
namespace Epic.OnlineServices
{
	public sealed class EpicAccountId
	{
		private readonly string _id;

		public EpicAccountId(string id)
		{
			_id = id;
		}

		public override string ToString() => _id;
	}
}
