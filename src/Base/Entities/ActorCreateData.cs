using Base.Core;
using Base.Levels.SceneObjectIds;
using Base.Serialization.General;

namespace Base.Entities
{
	/// <summary>
	/// Holds what is needed to recreate the actor on load: a scene id for placed actors, or a set
	/// definition for spawned ones.
	/// </summary>
	[SerializeType(
		SerializeMembersByDefault = SerializeMembersType.SerializeOwn,
		Embedded = true
	)]
	public class ActorCreateData
	{
		/// <summary>
		/// Defines the unique id of the scene object
		/// </summary>
		public SceneObjectId IdInScene;

		/// <summary>
		/// Serialized name of the actor (for debug purposes).
		/// </summary>
		public string Name;
		/// <summary>
		/// Actor set definition.
		/// </summary>
		public ComponentSetDef ActorSetDef;
	}
}
