/*
 * Asset holding a tactical actor's animation set: two default clips and the list of anim actions
 * that TacActorAnimActions searches by type and context.
 */
using Base;
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Animations
{
	/// <summary>
	/// Definition of animation set for specific tactical actor.
	/// </summary>
	[CreateAssetMenu(fileName = "TacActorAnimActionsDef", menuName = "Defs/Entities/Animations/TacActorAnimActions")]
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public class TacActorAnimActionsDef : ObjectDef
	{
		[Header("Actions")]
		public AnimationClip DefaultActionClip;

		public AnimationClip DefaultReactionClip;

		/// <summary>
		/// Order matters here, because lookups take the first entry that matches.
		/// </summary>
		[SerializeMember]
		public TacActorAnimActionBaseDef[] AnimActions;
	}
}
