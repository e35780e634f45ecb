/*
 * A def asset listing fixed encyclopedia entries for one category. GeneratedEntries wraps each
 * entry with an ID built from the asset name and the array index, builds that list on first access
 * and caches it.
 */
using System.Collections.Generic;
using Base.Defs;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Levels
{
    [CreateAssetMenu(fileName = "GeoPhoenixpediaEntriesDbDef", menuName = "Defs/Levels/GeoPhoenixpediaEntriesDbDef")]
    public class GeoPhoenixpediaEntriesDbDef : BaseDef
    {
        // Properties

        public PhoenixpediaCategoryType Category;
        public PhoenixpediaEntry[] Entries;

        public IEnumerable<Entry> GeneratedEntries => _generatedEntries ?? (_generatedEntries = GenerateEntries());

        // Fields

        private List<Entry> _generatedEntries;

        // Methods

        private List<Entry> GenerateEntries()
        {
            List<Entry> entries = new List<Entry>();
            for (int i = 0; i < Entries.Length; i++)
            {
                entries.Add(new Entry
                {
                    PhoenixpediaEntry = Entries[i],
                    PhoenixpediaEntryID = $"{name}_{i}"
                });
            }

            return entries;
        }

        // Types

        public class Entry : IPhoenixpediaEntrySource
        {
            // Properties

            public string PhoenixpediaEntryID { get; internal set; }
            public PhoenixpediaEntry PhoenixpediaEntry { get; internal set; }
        }
    }
}
