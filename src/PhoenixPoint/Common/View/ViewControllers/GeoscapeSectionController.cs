/*
 * Controls one geoscape section tab, made up of its button, progress display, blinker, new-item
 * marker and extra elements. SetState enables or greys out the tab and records the result in
 * _controllerEnabled, which Awake starts at true.
 */
using Base.UI;
using UnityEngine;

namespace PhoenixPoint.Common.View.ViewControllers;

public class GeoscapeSectionController : MonoBehaviour
{
    [Header("Linkable objects")]
    [LinkableUIAsset]
    public PhoenixGeneralButton Button;

    [LinkableUIAsset]
    public SectionTabProgressController Progress;

    [LinkableUIAsset]
    public GameObject Blinker;

    [LinkableUIAsset]
    public GameObject NewElement;

    [LinkableUIAsset]
    public GameObject ExtraElements;

    private bool _controllerEnabled;

    public bool ControllerEnabled => this._controllerEnabled;

    public void Awake()
    {
        this._controllerEnabled = true;
    }

    public void SetBlinker(bool enabled)
    {
        // Calls SetActive only when the state actually changes.
        if (Blinker.activeSelf != enabled)
        {
            Blinker.SetActive(enabled);
        }
    }

    public void SetNewElement(bool enabled)
    {
        if (NewElement.activeSelf != enabled)
        {
            NewElement.SetActive(enabled);
        }
    }

    public void SetState(bool enabled)
    {
        // Repeating the same value does nothing. Because the flag starts true, a first
        // SetState(true) leaves the alpha and interactable setting as they were authored.
        if (this._controllerEnabled == enabled)
        {
            return;
        }
        this._controllerEnabled = enabled;
        if (enabled)
        {
            this.Button.GetComponent<CanvasGroup>().alpha = 1f;
            this.Button.BaseButton.interactable = true;
        }
        else
        {
            // A disabled tab is drawn at 0.8 alpha, cannot be clicked, and has its extra elements
            // hidden.
            this.Button.GetComponent<CanvasGroup>().alpha = 0.8f;
            this.Button.BaseButton.interactable = false;
        }
        ExtraElements.SetActive(enabled);
    }
}
