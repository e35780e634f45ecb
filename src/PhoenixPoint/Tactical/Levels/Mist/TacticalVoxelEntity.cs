/*
 * Groups voxels with inclusive index bounds and a ground-contact flag. The lengths count cells, so
 * indices 2 to 4 give a length of 3.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PhoenixPoint.Tactical.Levels.Mist
{
	public class TacticalVoxelEntity
	{
		public Vector3Int MinIndices;
		public Vector3Int MaxIndices;
		public bool IsTouchingGround;
		public List<TacticalVoxel> Voxels;

		public int LengthX
		{
			get { return MaxIndices.x - MinIndices.x + 1; }
		}
		
		public int LengthY
		{
			get { return MaxIndices.y - MinIndices.y + 1; }
		}
		
		public int LengthZ
		{
			get { return MaxIndices.z - MinIndices.z + 1; }
		}
	}
}
