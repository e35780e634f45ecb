/*
 * Plays Clip on the attached Animator through a PlayableGraph built in OnEnable and destroyed in
 * OnDisable; the context-menu commands drive that graph's root playable.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Base.Utils
{
	[RequireComponent(typeof(Animator))]
	public class PlayAnimation : MonoBehaviour
	{
		public AnimationClip Clip;
		private PlayableGraph _playableGraph;

		[ContextMenu("Play")]
		public void Play()
		{
			// The graph is only built in play mode, so these commands do nothing in edit mode.
			if (!Application.isPlaying) return;
			var playerClip = _playableGraph.GetRootPlayable(0);
			playerClip.Play();
			// Rewinding after starting playback makes Play restart the clip.
			playerClip.SetTime(0f);
		}

		[ContextMenu("Pause")]
		public void Pause()
		{
			if (!Application.isPlaying) return;
			_playableGraph.GetRootPlayable(0).Pause();
		}

		[ContextMenu("Resume")]
		public void Resume()
		{
			if (!Application.isPlaying) return;
			_playableGraph.GetRootPlayable(0).Play();
		}

		private void OnEnable()
		{
			AnimationPlayableUtilities.PlayClip
				(GetComponent<Animator>(), Clip, out _playableGraph);
		}

		private void OnDisable()
		{
			_playableGraph.Destroy();
		}
	}
}
