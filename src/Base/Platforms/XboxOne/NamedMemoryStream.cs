/*
 * MemoryStream that carries a name; it either wraps a given byte array, writable or not, or starts
 * empty and expandable.
 */
using UnityEngine;

namespace Base.Platforms.XboxOne {
	public class NamedMemoryStream : System.IO.MemoryStream {
		public string Name { get; }

		public NamedMemoryStream(string name, byte[] data, bool writable) : base(data, writable) {
			this.Name = name;
    }
		public NamedMemoryStream(string name) {
			this.Name = name;
		}
	}
}
