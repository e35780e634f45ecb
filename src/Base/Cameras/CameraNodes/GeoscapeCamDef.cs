/*
 * Geoscape camera node that combines its inspector settings with the director's parameters into a
 * GeoscapeCameraParams.
 */
using PhoenixPoint.Geoscape.Cameras;
using UnityEngine;

namespace Base.Cameras.CameraNodes
{
	[CreateAssetMenu(fileName = "GeoscapeCamDef", menuName = "Defs/Cameras/GeoscapeCam")]
	public class GeoscapeCamDef : CamDef
	{
		public bool InputEnabled = true;
		public DirectorParamsTransform Target = DirectorParamsTransform.Target;
		public Vector3 Offset;
		public float FOV;

		public GeoscapeCameraParams GetGeoscapeParams(CameraDirectorParams directorParams)
		{
			GeoscapeCameraParams geoscapeCameraParams = new GeoscapeCameraParams();

			geoscapeCameraParams.InputEnabled = InputEnabled;
			geoscapeCameraParams.FOV = FOV;
			geoscapeCameraParams.Offset = Offset;

			// Without director parameters, only input, FOV and offset are set; TargetPosition and
			// InstantChase keep their defaults.
			if (directorParams == null)
			{
				return geoscapeCameraParams;
			}

			// Target selects which director position to follow; any other enum value leaves
			// TargetPosition unset.
			switch (Target)
			{
				case DirectorParamsTransform.Origin:
					geoscapeCameraParams.TargetPosition = directorParams.OriginPosition;
					break;
				case DirectorParamsTransform.Target:
					geoscapeCameraParams.TargetPosition = directorParams.TargetPosition;
					break;
			}

			// InstantChase is read only from geoscape director parameters; any other parameter
			// type gives false.
			geoscapeCameraParams.InstantChase = (directorParams as GeoCamDirectorParams)?.InstantChase ?? false;

			return geoscapeCameraParams;
		}
	}
}
