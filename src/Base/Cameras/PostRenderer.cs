using System.Collections;
using System.Linq;
using Base.Core;
using UnityEngine;

namespace Base.Cameras
{
	/// <summary>
	/// After the attached camera renders, waits for end of frame and then hands that camera to each
	/// IPostRender component found on the game object during Awake; components added later are not
	/// included.
	/// </summary>
	public class PostRenderer : MonoBehaviour
	{
		private Camera _camera;
		private System.Collections.Generic.List<IPostRender> _postRenders;

		private void Awake()
		{
			_camera = GetComponent<Camera>();
			_postRenders = GameUtl.Game().GetComponents<IPostRender>().ToList();
		}

		private IEnumerator OnPostRender()
		{
			yield return new WaitForEndOfFrame();

			foreach (IPostRender postRender in _postRenders)
			{
				postRender.PostRender(_camera);
			}
		}
	}
}
