/*
 * Shows one Phoenixpedia list row: a title, an optional item picture and a "new" marker. A
 * LocalizedEntry is built first and holds the entry together with its title, localized once. The
 * controller's Init then only copies those values into the UI. Hovering the row is reported
 * through PointerEntered, which passes the row itself.
 */
using Base.Core;
using Base.UI;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Phoenixpedia
{
    public class PhoenixpediaEntryController : MonoBehaviour, IPointerEnterHandler
    {
        /// <summary>
        /// Wraps an entry with its title localized once and a lower-case copy of it, so later reads
        /// do not run localization again.
        /// </summary>
        public class LocalizedEntry
        {
            public PhoenixpediaEntry Entry { get; private set; }

            public string LocalizedTitle { get; private set; }

            public string LocalizedTitleLower { get; private set; }

            public void Init(PhoenixpediaEntry entry)
            {
                Entry = entry;
                LocalizedTitle = entry.Title.Localize();
                LocalizedTitleLower = LocalizedTitle.ToLower();
            }
        }

        [LinkableUIAsset]
        public Text Title;

        [LinkableUIAsset]
        public GameObject NotificationRoot;

        [LinkableUIAsset]
        public Image ItemImage;

        [LinkableUIAsset]
        public GameObject ItemImageRoot;

        public System.Action<PhoenixpediaEntryController> PointerEntered;

        public PhoenixpediaEntry Entry => LocEntry.Entry;

        public string LocalizedTitleLower => LocEntry.LocalizedTitleLower;

        public LocalizedEntry LocEntry { get; private set; }

        public void Init(LocalizedEntry locEntry)
        {
            LocEntry = locEntry;
            Title.text = locEntry.LocalizedTitle;
            // The marker follows the entry's IsNew flag at the time Init runs; SetInspected later
            // hides it without touching that flag.
            NotificationRoot.SetActive(locEntry.Entry.IsNew);
            // The image root is shown only when the entry has a sprite; otherwise the whole root
            // is hidden and the previous sprite is left in place.
            if (locEntry.Entry.ItemImage != null)
            {
                ItemImageRoot.gameObject.SetActive(value: true);
                ItemImage.sprite = locEntry.Entry.ItemImage;
            }
            else
            {
                ItemImageRoot.gameObject.SetActive(value: false);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            PointerEntered?.Invoke(this);
        }

        public void SetInspected()
        {
            NotificationRoot.SetActive(false);
        }
    }
}
