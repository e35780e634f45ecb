/*
 * Shows the runtime build version in a linked text field and, once on Awake, shows or hides a
 * build-notes group according to a serialized flag.
 */
using UnityEngine;
using Base.UI;

namespace PhoenixPoint.Home.View.ViewModules
{
    public class UIModuleBuildRevision: UIModuleBehavior
    {
        [Header("Linkable objects")]
        [LinkableUIAsset]
        public UnityEngine.UI.Text BuildRevisionNumber;
        [LinkableUIAsset]
        public GameObject BuildNotesGroup;

        public bool ShowBuildNotesText = false;
   
        private void Awake()
        {
             BuildNotesGroup.SetActive(ShowBuildNotesText);
        }

        public void SetRevisionNumber()
        {
            BuildRevisionNumber.text = Base.Build.RuntimeBuildInfo.Version;

            // Also blanks the Text on the parent object; GetComponent returns null if the parent
            // has none.
            BuildRevisionNumber.transform.parent.GetComponent<UnityEngine.UI.Text>().text = "";
        }
    }
}
