/*
 * Placement and state of one Phoenix base facility: grid cell, corridor level, rotation, parcel
 * and parcel scene position, facility id and integrity.
 */
using System;
using Base.Defs;
using Base.Levels;
using Base.Levels.SceneObjectIds;
using Base.Serialization.General;
using Newtonsoft.Json;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Levels.MapGeneration;
using UnityEngine;

namespace PhoenixPoint.Common.Levels.Missions
{
	[Serializable]
	[SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
	public class PhoenixBaseFacilityData
	{
		/// <summary>
		/// PhoenixBaseLayoutData.Validate uses this together with IsCorridorLevel to detect two
		/// entries in the same slot.
		/// </summary>
		public Vector2 GridPosition;

		public bool IsCorridorLevel;

		public PhoenixBaseLayoutRotation Rotation;

		public MapParcelDef ParcelDef;

		public SceneObjectId ParcelPosId;

		public uint FacilityID;

		public float Integrity;
	}
}
