/*
 * Shows cover icons around the battle cursor in up to four directions. Callers reset every group
 * first, then call SetCoverGroup once for each direction that has cover. Inside each group, child
 * 0 is the high-cover icon and child 1 is the low-cover icon.
 */
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.View
{
    public class BattleCursorCoverVisuals : MonoBehaviour
    {
        public GameObject UpCovers;
        public GameObject DownCovers;
        public GameObject LeftCovers;
        public GameObject RightCovers;

        public Vector3 CoverDirectionUp;
        public Vector3 CoverDirectionDown;
        public Vector3 CoverDirectionLeft;
        public Vector3 CoverDirectionRight;

        public void ResetCoverVisuals()
        {
            ResetCoverGroup(UpCovers);
            ResetCoverGroup(DownCovers);
            ResetCoverGroup(LeftCovers);
            ResetCoverGroup(RightCovers);
        }

        /// <summary>
        /// The direction has to equal one of the configured vectors, and a direction that matches
        /// none shows nothing. The checks are independent, so if two configured vectors are equal,
        /// both of their groups are shown.
        /// </summary>
        public void SetCoverGroup(Vector3 direction, CoverInfo coverInfo)
        {
            if (direction == CoverDirectionUp)
            {
                SetCover(UpCovers, coverInfo);
            }

            if (direction == CoverDirectionDown)
            {
                SetCover(DownCovers, coverInfo);
            }

            if (direction == CoverDirectionLeft)
            {
                SetCover(LeftCovers, coverInfo);
            }

            if (direction == CoverDirectionRight)
            {
                SetCover(RightCovers, coverInfo);
            }
        }

        private void SetCover(GameObject coverGroup, CoverInfo coverInfo)
        {
            coverGroup.gameObject.SetActive(true);

            // Any other cover type leaves the group active with none of its children shown.
            switch (coverInfo.CoverType)
            {
                case CoverType.High:
                    coverGroup.transform.GetChild(0).gameObject.SetActive(true);
                    break;
                case CoverType.Low:
                    coverGroup.transform.GetChild(1).gameObject.SetActive(true);
                    break;
            }
        }

        private void ResetCoverGroup(GameObject coverGroup)
        {
            coverGroup.gameObject.SetActive(false);

            // Hides every child so that icons from the previous cursor position do not linger.
            foreach(Transform transform in coverGroup.transform)
            {
                transform.gameObject.SetActive(false);
            }
        }
    }
}
