using System;
using Base.Serialization.General;

namespace PhoenixPoint.Tactical.Entities.Animations
{
	/// <summary>
	/// Shoot animation variations. Character can be one-handed or two-handed.
	/// </summary>
	[Serializable]
	public class TacActorShootVariations : TacticalClipsHandVariations<ShootClips>
	{
	}
}
