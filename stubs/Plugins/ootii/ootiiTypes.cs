// Stand-in of the ootii actor and camera framework (com.ootii): only the types that its delegates,
// held in src/com/ootii, name.
using UnityEngine;

namespace com.ootii.Actors
{
	public interface ICharacterController
	{
	}
}

namespace com.ootii.Cameras
{
	public class BaseCameraRig : MonoBehaviour
	{
	}
}
