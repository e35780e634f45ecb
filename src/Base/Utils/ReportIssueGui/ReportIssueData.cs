/*
 * Captures the map generation data, the camera pose and the scene of the current game so they can
 * travel with an issue report. Serialize turns one instance into bytes with the game's serializer,
 * blocking until the write finishes.
 */
using System;
using Base.Core;
using Base.Serialization;
using Base.Serialization.General;
using PhoenixPoint.Common.Levels.MapGeneration;
using UnityEngine;

namespace Base.Utils.ReportIssueGui
{
	[Serializable]
	[SerializeType(Embedded = true, SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
	public class ReportIssueData
	{
		public const string FILE_EXTENSION = "j";
		
		public MapPlotInstanceData MapPlotInstanceData;
		public MapPlotGenerationData MapPlotGenerationData;
		public Vector3 CameraPosition = Vector3.zero;
		public Quaternion CameraRotation = Quaternion.identity;
		public string ScenePath;
		public bool IsTactical;

		/// <summary>
		/// Requires the game's SerializationComponent to be present. The write runs as a promise
		/// and is driven to completion synchronously, so the caller gets the bytes on return.
		/// </summary>
		public static byte[] Serialize(ReportIssueData issueData)
		{
			SerializationComponent serializationComponent = GameUtl.GameComponent<SerializationComponent>();
			Serializer serializer = serializationComponent.Serializer;
			TimeSlice sync = new TimeSlice(100000f);
			// The serializer places its output in this holder, not in a return value.
			ByRef<byte[]> bytes = new ByRef<byte[]>(null);

			// The instance is wrapped into a one-element sequence. The extension is passed with
			// its leading dot, giving ".j".
			var promise = serializer.Write(Global.Enumerate(issueData), "." + FILE_EXTENSION, bytes, sync);

			Timing.RunUntilComplete(promise);

			return bytes.Value;
		}
	}
}
