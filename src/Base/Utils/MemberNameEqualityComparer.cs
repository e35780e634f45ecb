/*
 * Compares members by name only, so overloads, or a field and a method with the same name, count
 * as one. GetHashCode needs a non-null member.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Base.Utils
{
    /// <summary>
    /// Members are equal when their names are.
    /// </summary>
    public class MemberNameEqualityComparer : IEqualityComparer<MemberInfo>
    {
        public static readonly MemberNameEqualityComparer Default = new MemberNameEqualityComparer();

        public bool Equals(MemberInfo x, MemberInfo y) => x?.Name == y?.Name;

        public int GetHashCode(MemberInfo obj) => obj.Name.GetHashCode();
    }
}
