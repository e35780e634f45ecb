/*
 * Holds the title, subtitle and entry text prefabs plus a content root transform; it has no logic
 * of its own.
 */
using Base.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewControllers;

public class CreditsPeopleController : MonoBehaviour
{
    [LinkableUIAsset]
    public Text TitlePrefab;

    [LinkableUIAsset]
    public Text SubtitlePrefab;

    [LinkableUIAsset]
    public Text EntriesPrefab;

    [LinkableUIAsset]
    public Transform ContentRoot;
}
