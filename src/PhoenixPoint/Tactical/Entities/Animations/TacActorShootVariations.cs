using System;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Animations.Sequences;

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
