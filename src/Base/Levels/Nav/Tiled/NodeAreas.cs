/*
 * Holds a 32-bit navigation area mask as a serializable value, with bitwise overlap and
 * containment tests and equality by mask alone.
 */
using UnityEngine;
using Base.Serialization.General;
namespace Base.Levels.Nav.Tiled
{ 
	[SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeAll)]
	public struct NodeAreas
	{		
		public static readonly NodeAreas None = new NodeAreas { AreaMask = 0 };
		public static readonly NodeAreas All = new NodeAreas { AreaMask = 0xffffffff };
		public uint AreaMask;
		public NodeAreas(uint mask)
		{
			this.AreaMask = mask;
		}
		public bool Intersects(NodeAreas other)
		{
			// None intersects nothing, not even itself.
			return (this.AreaMask & other.AreaMask) != 0;
		}
		public bool Contains(NodeAreas other)
		{
			// Every bit of other must be set here: 6 (0b110) contains 4, and any mask contains
			// None.
			return (this.AreaMask & other.AreaMask) == other.AreaMask;
		}
		public override bool Equals(object other)
		{
			if (!(other is NodeAreas))
				return false;
			return this == (NodeAreas)other;
		}
		public override int GetHashCode()
		{
			return AreaMask .GetHashCode ();
		}
		/// <summary>
		/// Compares only AreaMask, the same value GetHashCode uses.
		/// </summary>
		public static bool operator ==(NodeAreas a, NodeAreas b) { return a.AreaMask == b.AreaMask; }
		public static bool operator !=(NodeAreas a, NodeAreas b) { return !(a == b); }
	} 
} 
