// Stand-in of the MirzaBeig particle systems pack's Rotator: turns its transform each frame by
// localRotationSpeed (degrees per second about its own axes).
using UnityEngine;

namespace MirzaBeig.ParticleSystems
{
	public class Rotator : MonoBehaviour
	{
		public Vector3 localRotationSpeed;

		private void Update()
		{
			transform.Rotate(localRotationSpeed * Time.deltaTime);
		}
	}
}
