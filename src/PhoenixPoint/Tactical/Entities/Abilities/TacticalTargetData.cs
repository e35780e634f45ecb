/*
 * Serializable targeting settings for tactical abilities, adding result type, tags, voxel type,
 * floor positions, line-of-sight and range limits to TargetData.
 */
using Base.UI;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical.Levels.Mist;
using System;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities;

[Serializable]
public class TacticalTargetData : TargetData
{
	public TargetResult TargetResult;

	public GameTagsList TargetTags;

	public TacticalVoxelType TargetVoxelType;

	[Space]
	public bool OrthogonalPosition;

	public FloorPositionType FloorPositions;

	[Header("Line of Sight")]
	public LineOfSightType LineOfSight;

	public LineOfSightType FactionVisibility;

	[Tooltip("When the actor is on the second floor, can he peek down from the edge. Only works when targeting actors")]
	public bool CanPeekFromEdge;

	public bool SnapResultPosition = true;

	public bool SnapResultDirection = true;

	/// <summary>
	/// Infinity by default, so there is no upper range limit unless one is set; MinRange defaults
	/// to 0.
	/// </summary>
	public float Range = float.PositiveInfinity;

	[Header("Range")]
	public float MinRange;

	[Tooltip("Only works when targeting actors")]
	public bool HorizontalRangeOnly;

	/// <summary>
	/// MemberwiseClone makes a shallow copy, so reference-type fields such as TargetTags point to
	/// the same objects as the original.
	/// </summary>
	public TacticalTargetData Clone()
	{
		return (TacticalTargetData)MemberwiseClone();
	}
}
