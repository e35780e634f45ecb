/*
 * Marks a game tag class as mutually exclusive and answers, with a per-type cache, whether a type
 * carries that mark. GameTagsList uses the answer to refuse or replace other tags of the same
 * type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Common.Entities.GameTags
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class MutuallyExclusiveGameTagAttribute : Attribute
    {
        private static readonly Dictionary<Type, bool> _mutuallyExclusiveTypesDatabase = new Dictionary<Type, bool>();

        public static bool IsMutuallyExclusive(Type type)
        {
            if (!_mutuallyExclusiveTypesDatabase.TryGetValue(type, out var result))
            {
                // Attribute.IsDefined also checks inherited attributes, so subclasses of a marked
                // tag type count as exclusive too.
                result = IsDefined(type, typeof(MutuallyExclusiveGameTagAttribute));
                // Each type is looked up by reflection once; later calls read the cached result.
                _mutuallyExclusiveTypesDatabase.Add(type, result);
            }

            return result;
        }
    }
}
