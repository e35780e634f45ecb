/*
 * Shows one or two class icons for an actor. With one class, only the main icon is drawn,
 * unmasked. With two or more, the first two entries fill the main and secondary icons, the main
 * icon's mask is enabled and a splitter is shown between them. Entries after the second are
 * ignored. SetColor switches both icons between primary and secondary colouring.
 */
using System.Collections.Generic;
using System.Linq;
using Base.UI;
using PhoenixPoint.Common.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewControllers;

[ExecuteInEditMode]
public class ActorClassIconElement : MonoBehaviour
{
    [LinkableUIAsset]
    public Image MainClassIcon;

    [LinkableUIAsset]
    public Image MainClassIconMask;

    [LinkableUIAsset]
    public Image SecondaryClassIcon;

    [LinkableUIAsset]
    public Image Splitter;

    public void SetClassIcons(ICollection<ViewElementDef> classViewElements)
    {
        var count = classViewElements.Count;

        // The splitter is hidden up front, and only the two-icon branch turns it back on.
        Splitter.gameObject.SetActive(false);

        // An empty collection hides both icons and leaves their sprites unchanged.
        if (count == 0)
        {
            MainClassIcon.gameObject.SetActive(false);
            SecondaryClassIcon.gameObject.SetActive(false);
            return;
        }

        if (classViewElements.Count == 1)
        {
            MainClassIcon.sprite = classViewElements.ElementAt(0).SmallIcon;
            MainClassIconMask.enabled = false;

            MainClassIcon.gameObject.SetActive(true);
            SecondaryClassIcon.gameObject.SetActive(false);
        }
        else
        {
            MainClassIcon.sprite = classViewElements.ElementAt(0).SmallIcon;

            SecondaryClassIcon.sprite = classViewElements.ElementAt(1).SmallIcon;

            MainClassIconMask.enabled = true;

            MainClassIcon.gameObject.SetActive(true);
            SecondaryClassIcon.gameObject.SetActive(true);
            Splitter.gameObject.SetActive(true);
        }
    }

    public void SetColor(bool usePrimaryColor)
    {
        // The color controller's flag is the inverse of the argument. UpdateColor applies it
        // immediately, even to an icon that is currently hidden.
        MainClassIcon.GetComponent<UIColorController>().UseSecondaryColor = !usePrimaryColor;
        MainClassIcon.GetComponent<UIColorController>().UpdateColor();
        SecondaryClassIcon.GetComponent<UIColorController>().UseSecondaryColor = !usePrimaryColor;
        SecondaryClassIcon.GetComponent<UIColorController>().UpdateColor();
    }
}
