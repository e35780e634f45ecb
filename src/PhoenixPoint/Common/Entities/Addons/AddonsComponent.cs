using Base.Core;
using Base.Defs;

namespace PhoenixPoint.Common.Entities.Addons
{
	/// <summary>
	/// Gives an actor its addons manager: the def's rig under the actor and the skeleton chassis
	/// as the root of its addon tree.
	/// </summary>
	public class AddonsComponent : DefineableBehavior, IAddonsManagerProvider
	{
		public AddonsComponentDef AddonsComponentDef => this.Def<AddonsComponentDef>();

		public AddonsManager AddonsManager { get; private set; }

		/// <summary>
		/// Builds the manager on the first call; later calls keep it.
		/// </summary>
		public void SetupAddonsManager()
		{
			if (AddonsManager != null)
			{
				return;
			}

			DefRepository repo = GameUtl.GameComponent<DefRepository>();
			AddonsManager = repo.Instantiate<AddonsManager>(AddonsComponentDef.AddonsManagerDef);
			AddonsManager.SetupRig(transform);
			if (AddonsManager.AddonsManagerDef.SkeletonChassisAddonDef != null)
			{
				repo.Instantiate<Addon>(AddonsManager.AddonsManagerDef.SkeletonChassisAddonDef).TransferToEmpty(AddonsManager);
			}
		}
	}
}
