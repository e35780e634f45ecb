/*
 * Watches an addon manager's visual create/destroy and attach/detach events. When a second change
 * lands in the same frame while the root motion node is active, it deactivates that node's
 * GameObject and turns itself on. The next Update reactivates the node, reinitializes joints and
 * turns itself off again. Init has to run first, because OnDestroy unsubscribes from the manager
 * that Init stored.
 */
using UnityEngine;

namespace PhoenixPoint.Common.Entities.Addons
{
	public class AddonPhysicsCrashHackFix : MonoBehaviour
	{
		public static bool HierarchyCouldBeDisabled = true;

		public int LastChangesFrame;

		public AddonsManager AddonManager;

		public void Init(AddonsManager manager)
		{
			AddonManager = manager;
			AddonManager.AddonVisualsCreating += OnAddonChanging;
			AddonManager.AddonVisualsDestroying += OnAddonChanging;
			AddonManager.AddonAttaching += OnAddonChanging;
			AddonManager.AddonDetaching += OnAddonChanging;
			// Starts disabled so Update runs only after a same-frame burst of changes has switched
			// the component on.
			base.enabled = false;
		}

		private void OnDestroy()
		{
			AddonManager.AddonVisualsCreating -= OnAddonChanging;
			AddonManager.AddonVisualsDestroying -= OnAddonChanging;
			AddonManager.AddonAttaching -= OnAddonChanging;
			AddonManager.AddonDetaching -= OnAddonChanging;
		}

		private void OnDisable()
		{
			// enabled is still true here when the whole GameObject is being deactivated rather
			// than the component switched off, so the node is restored in that case.
			if (base.enabled)
			{
				AddonManager.RootMotionNode.gameObject.SetActive(value: true);
				base.enabled = false;
			}
		}

		private void OnAddonChanging(Addon addon)
		{
			// The first change in a frame only records the frame. A second change in the same
			// frame triggers deactivation.
			if (LastChangesFrame == Time.frameCount && AddonManager.RootMotionNode.gameObject.activeSelf)
			{
				AddonManager.RootMotionNode.gameObject.SetActive(value: false);
				base.enabled = true;
			}
			LastChangesFrame = Time.frameCount;
		}

		private void Update()
		{
			// Passes when the last change was this frame or the previous one. Changes at frame 100
			// pass in Updates at frames 100 and 101.
			if (LastChangesFrame + 1 >= Time.frameCount)
			{
				if ((bool)AddonManager.RootMotionNode)
				{
					AddonManager.RootMotionNode.gameObject.SetActive(value: true);
					AddonManager.ReinitializeJoints();
				}
				base.enabled = false;
			}
		}
	}
}
