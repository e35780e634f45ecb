/*
 * Modal that shows a geoscape tutorial step's title, description and image, and raises OnConfirm
 * when its confirm button is clicked. SetTutorialStep sets the localization terms and the
 * formatted description. If the description object is active but an ancestor is hidden, its
 * content update is repeated in Update once it becomes visible, and it stays transparent until
 * then. Start also wires a test button to open a fixed URL, and starts video playback as soon as a
 * clip finishes loading.
 */
using System;
using Base.UI;
using Base.UI.VideoPlayback;
using I2.Loc;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewModules;

public class UIModuleTutorialModal : UIModuleBehavior
{
    [LinkableUIAsset]
    public Button ConfirmButton;

    [LinkableUIAsset]
    public Text Title;

    [LinkableUIAsset]
    public Text Description;

    [LinkableUIAsset]
    public global::UnityTools.UI.QuasaTra.QuasaTra DescriptionText;

    [LinkableUIAsset]
    public CanvasGroup DescriptionTextRoot;

    [LinkableUIAsset]
    public Image Image;

    public VideoPlaybackController VideoPlayback;

    public PhoenixGeneralButton TestVideoButton;

    private bool _queryWhenVisible;

    public event Action OnConfirm;

    public void Start()
    {
        ConfirmButton.onClick.AddListener(ConfirmClicked);
        TestVideoButton.PointerClicked += OnTestVideoClicked;
        VideoPlayback.VideoPlaybackClipFinishedLoading += OnFinishedLoading;
    }

    private void ConfirmClicked()
    {
        this.OnConfirm?.Invoke();
    }

    public void SetTutorialStep(GeoscapeTutorialStep step)
    {
        Title.GetComponent<Localize>().SetTerm(step.Title.LocalizationKey);
        Description.GetComponent<Localize>().SetTerm(step.Description.LocalizationKey);
        DescriptionText.Text = step.Description.Localize();
        DescriptionText.UpdateContent();
        // Uses the localized image when one exists and falls back to step.Image when it is null.
        Image.sprite = step.LocalizedImage.Localize() ?? step.Image;
        // activeSelf true with activeInHierarchy false means a parent is inactive. The content is
        // refreshed again once it is visible, and alpha 0 hides it meanwhile.
        if (DescriptionText.gameObject.activeSelf && !DescriptionText.gameObject.activeInHierarchy)
        {
            _queryWhenVisible = true;
            DescriptionTextRoot.alpha = 0f;
        }
    }

    private void OnTestVideoClicked()
    {
        Application.OpenURL("https://www.youtube.com/watch?v=831TVeQlcrE");
    }

    private void OnFinishedLoading()
    {
        VideoPlayback.Play();
    }

    private void Update()
    {
        // Runs every frame but acts only once for each pending refresh, then restores full alpha.
        if (DescriptionText.gameObject.activeInHierarchy && _queryWhenVisible)
        {
            DescriptionText.UpdateContent();
            _queryWhenVisible = false;
            DescriptionTextRoot.alpha = 1f;
        }
    }
}
