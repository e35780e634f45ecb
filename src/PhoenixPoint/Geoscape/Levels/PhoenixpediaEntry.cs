/*
 * Serializable data for encyclopedia entries and their categories. Text and images are set as
 * data, while category, source and the new flag are set from inside the assembly; a category
 * reports whether any entry it holds is new.
 */
using System;
using System.Linq;
using Base.UI;
using UnityEngine;
using System.Collections.Generic;

namespace PhoenixPoint.Geoscape.Levels
{
    [Serializable]
    public class PhoenixpediaEntry
    {
        public LocalizedTextBind Description;
        public LocalizedTextBind Title;

        public Sprite DetailsImage;
        public LocalizedImageBind LocalizedDetailsImage;
        public Sprite ItemImage;

        public PhoenixpediaCategory Category { get; internal set; }
        public IPhoenixpediaEntrySource Source { get; internal set; }
        public bool IsNew { get; internal set; }


        /// <summary>
        /// Prefers the localized image and falls back to DetailsImage when there is no localized
        /// bind or it yields null.
        /// </summary>
        public Sprite GetDetalImage()
        {
            return LocalizedDetailsImage?.Localize() ?? DetailsImage;
        }
    }

    [Serializable]
    public class PhoenixpediaCategory
    {
        /// <summary>
        /// Not serialized, so the list is filled at runtime rather than saved with the category.
        /// </summary>
        [NonSerialized]
        public readonly List<PhoenixpediaEntry> Entries = new List<PhoenixpediaEntry>();

        public PhoenixpediaCategoryType Type;

        public LocalizedTextBind Title;

        /// <summary>
        /// False for a category with no entries.
        /// </summary>
        public bool HasNewEntries => Entries.Any(e => e.IsNew);

    }
}
