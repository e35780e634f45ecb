/*
 * Walks an object graph by reflection as a lazy depth-first sequence. It yields one MemberData per
 * public instance field or property by default, and one per element when a value is enumerable.
 * Each MemberData links to its Parent, so a caller can rebuild the access path as a string.
 * EnumerateMembers wraps the root in a MemberData with no MemberInfo and passes a predicate that
 * decides, for each yielded entry, whether to descend into it.
 */
using System.Collections.Generic;
using Base.Utils.Maths;
using System.Reflection;
using System;
using System.Linq;
using System.Text;

namespace Base.Utils
{
	public static class MemberEnumerator
	{
		[Flags]
		public enum MemberTypeFlags
		{
			None = 0,
			Field = 1,
			Property = 2,
			All = Field | Property
		}

		private static bool IsMemberType(MemberInfo mi, MemberTypeFlags memberTypeFlags)
		{
			if ((memberTypeFlags & MemberTypeFlags.Field) != 0 && mi.MemberType == MemberTypes.Field) return true;
			if ((memberTypeFlags & MemberTypeFlags.Property) != 0 && mi.MemberType == MemberTypes.Property) return true;
			return false;
		}

		private static object GetMemberValue(MemberInfo mi, object obj)
		{
			var fi = mi as FieldInfo;
			if (fi != null) return fi.GetValue(obj);
			return ((PropertyInfo)mi).GetValue(obj);
		}

		public class MemberData
		{
			public MemberData      Parent;
			public MemberInfo      MemberInfo;
			public int             Index = -1;
			public object          Value;

			public IEnumerable<MemberData> GetPath()
			{
				return GetPathReverse().Reverse();
			}

			private IEnumerable<MemberData> GetPathReverse()
			{
				var data = this;
				while (data != null)
				{
					yield return data;
					data = data.Parent;
				}
			}

			/// <summary>
			/// The root has no MemberInfo, so its Value text starts the string; for example, root
			/// R, list field Items, element 2 and field Name give R.Items[2].Name.
			/// </summary>
			public string GetPathString()
			{
				var sb = new StringBuilder();
				foreach (var part in GetPath().ToList())
				{
					if (part.MemberInfo != null)
					{
						if (part.Index >= 0)
						{
							sb.Append("[");
							sb.Append(part.Index);
							sb.Append("]");
						}
						else
						{
							sb.Append(".");
							sb.Append(part.MemberInfo.Name);
						}
					}
					else
					{
						sb.Append(part.Value);
					}
				}
				return sb.ToString();
			}
		}

		private static bool ShouldEnumerateMember(MemberData data, bool recurse, bool expandUnityObjects)
		{
			if (!recurse) return false; 
			// UnityEngine objects are still yielded, but their own members are skipped unless
			// expandUnityObjects is set.
			if (!expandUnityObjects && data.Value is UnityEngine.Object) return false;
			return true;
		}

		public static IEnumerable<MemberData> EnumerateMembers(object obj, bool recursive = true, bool expandUnityObjects = false, BindingFlags bindFlags = BindingFlags.Instance | BindingFlags.Public, MemberTypeFlags memberTypeFlags = MemberTypeFlags.All)
		{
			return
				EnumerateMembersInternal(
					new MemberData { Value = obj }, 
					bindFlags, 
					memberTypeFlags, 
					data => ShouldEnumerateMember(data, recursive, expandUnityObjects));
		}

		private static IEnumerable<MemberData> EnumerateMembersInternal(MemberData parent, BindingFlags bindFlags, MemberTypeFlags memberTypeFlags, Func<MemberData, bool> shouldEnumerate)
		{
			// Enumerable values are walked by element instead of by their members; a string is
			// enumerable too, so descending into a string lists each of its characters as an
			// indexed entry.
			if (parent.Value is System.Collections.IEnumerable enumerableVal)
			{
				int i = 0;
				foreach (var val in enumerableVal)
				{
					var data = 
						new MemberData
						{
							Parent = parent,
							MemberInfo = parent.MemberInfo,
							Index = i++,
							Value = val,
						};
					yield return data;
					if (shouldEnumerate(data))
					{
						foreach (var subData in EnumerateMembersInternal(data, bindFlags, memberTypeFlags, shouldEnumerate))
						{
							yield return subData;
						}
					}
				}
			}
			else
			{
				// A null member is still yielded by its owner but yields nothing here.
				if (parent.Value == null) yield break;
				var members = from m in parent.Value.GetType().GetMembers(bindFlags)
					where IsMemberType(m, memberTypeFlags)
					select m;
				foreach (var mi in members)
				{
					var data = new MemberData
					{
						Parent = parent,
						MemberInfo = mi,
						Value = GetMemberValue(mi, parent.Value),
					};
					yield return data;
					// Recursion follows references with no visited set, so reference cycles with
					// recursion on never end. A value type member of the same type as its owner
					// is listed but not expanded.
					if (shouldEnumerate(data) && !(data.Value is ValueType && data.Value.GetType() == parent.Value.GetType()))
					{
						foreach (var subData in EnumerateMembersInternal(data, bindFlags, memberTypeFlags, shouldEnumerate))
						{
							yield return subData;
						}
					}
				}
			}
		}
	}
}
