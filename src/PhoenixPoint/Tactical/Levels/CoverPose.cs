/*
 * Pose a unit takes at a cover spot: the cover found, its grid position and facing, and an
 * optional target and weapon that the derived properties read.
 */
using Base.Utils.Maths;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels;

public struct CoverPose
{
	public CoverInfo CoverInfo;

	public Vector3 FaceDir;

	public Vector3 GridPos;

	public TacticalAbilityTarget LookAtTarget;

	public Entities.Weapons.Weapon LookAtUsedWeapon;

	public Vector3 CoverDir => CoverInfo.DirectionFromSource;

	public Vector3 FaceDirRight => Vector3.Cross(Vector3.up, FaceDir).normalized;

	/// <summary>
	/// Any type other than Low, None included, counts as standing.
	/// </summary>
	public bool IsStanding => CoverInfo.CoverType != CoverType.Low;

	public bool WillStepout
	{
		get
		{
			if (LookAtTarget != null)
			{
				// The unit steps out when the target's shoot-from position differs from GridPos by
				// more than 1e-5; with no target it never does.
				return !Utl.Equals(GridPos, LookAtTarget.ShootFromPos, 1E-05f);
			}
			return false;
		}
	}

	/// <summary>
	/// Requires LookAtTarget to be set, unlike WillStepout, which checks for null.
	/// </summary>
	public Vector3 DirToTarget => (LookAtTarget.GetActorOrWorkingPosition() - GridPos).normalized;

	public override string ToString()
	{
		return $"CoverPose: Pos-{GridPos}, Dir-{FaceDir}, Type-{CoverInfo.CoverType}, Hit-\"{CoverInfo.Hit.collider?.name}\", LookAtTarget-\"{LookAtTarget}\"";
	}
}
