/*
 * Shared definitions of the binary format used by BinReadStream and BinWriteStream: the header
 * magic, the one-byte type tags with their fixed payload sizes, the mapping between tags and CLR
 * types, and a table that turns serialization keys into dense integer ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Base.Serialization.Streams
{
	public static class BinStream
	{
		/// <summary>
		/// Written as a uint32 at offset 0 and checked when a stream is opened for reading.
		/// </summary>
		public static uint HeaderMagic = 2870285135u;

		/// <summary>
		/// Each tag appears once, so Value2Type can invert this map without duplicate keys. void
		/// stands for Empty, object for Object and Array for Array.
		/// </summary>
		public static Dictionary<Type, BinStream.ValueType> Type2Value = new Dictionary<Type, BinStream.ValueType>
		{
			{
				typeof(void),
				BinStream.ValueType.Empty
			},
			{
				typeof(bool),
				BinStream.ValueType.Bool
			},
			{
				typeof(byte),
				BinStream.ValueType.Byte
			},
			{
				typeof(sbyte),
				BinStream.ValueType.Sbyte
			},
			{
				typeof(char),
				BinStream.ValueType.Char
			},
			{
				typeof(short),
				BinStream.ValueType.Short
			},
			{
				typeof(ushort),
				BinStream.ValueType.Ushort
			},
			{
				typeof(int),
				BinStream.ValueType.Int
			},
			{
				typeof(uint),
				BinStream.ValueType.Uint
			},
			{
				typeof(long),
				BinStream.ValueType.Long
			},
			{
				typeof(ulong),
				BinStream.ValueType.Ulong
			},
			{
				typeof(float),
				BinStream.ValueType.Float
			},
			{
				typeof(double),
				BinStream.ValueType.Double
			},
			{
				typeof(SerializationID),
				BinStream.ValueType.StringRef
			},
			{
				typeof(string),
				BinStream.ValueType.StringVal
			},
			{
				typeof(object),
				BinStream.ValueType.Object
			},
			{
				typeof(Array),
				BinStream.ValueType.Array
			}
		};

		public static Dictionary<BinStream.ValueType, Type> Value2Type = BinStream.Type2Value.ToDictionary((KeyValuePair<Type, BinStream.ValueType> kv) => kv.Value, (KeyValuePair<Type, BinStream.ValueType> kv) => kv.Key);

		/// <summary>
		/// Returns the payload size in bytes after the type byte. -1 means the size is not fixed
		/// and an int32 size follows the type byte instead, as for Array, Object and StringVal;
		/// Invalid and unknown tags also give -1. StringRef takes 4 bytes because it holds a key
		/// id.
		/// </summary>
		public static int GetValueSize(BinStream.ValueType valType)
		{
			switch (valType)
			{
			case BinStream.ValueType.Empty:
				return 0;
			case BinStream.ValueType.Array:
			case BinStream.ValueType.Object:
				break;
			case BinStream.ValueType.Bool:
			case BinStream.ValueType.Byte:
			case BinStream.ValueType.Sbyte:
				return 1;
			case BinStream.ValueType.Char:
			case BinStream.ValueType.Short:
			case BinStream.ValueType.Ushort:
				return 2;
			case BinStream.ValueType.Int:
			case BinStream.ValueType.Uint:
			case BinStream.ValueType.Float:
			case BinStream.ValueType.StringRef:
				return 4;
			case BinStream.ValueType.Long:
			case BinStream.ValueType.Ulong:
			case BinStream.ValueType.Double:
				return 8;
			default:
				if (valType != BinStream.ValueType.StringVal)
				{
					return -1;
				}
				break;
			}
			return -1;
		}

		/// <summary>
		/// Stored as a single byte before every value. The reader uses Invalid (0) to signal a
		/// failed header read.
		/// </summary>
		public enum ValueType : byte
		{
			Invalid,
			Empty,
			Bool,
			Byte,
			Sbyte,
			Char,
			Short,
			Ushort,
			Int,
			Uint,
			Long,
			Ulong,
			Float,
			Double,
			StringRef,
			StringVal,
			Array,
			Object
		}

		/// <summary>
		/// Two-way map between keys and ids. Ids are assigned 0, 1, 2 and so on in first-use order
		/// and are never reused until Clear.
		/// </summary>
		public sealed class Key2Id
		{
			public void Clear()
			{
				this._key2Id.Clear();
				this._id2key.Clear();
			}

			public int GetKeyId(SerializationID key)
			{
				int keyId;
				if (!this._key2Id.TryGetValue(key, out keyId))
				{
					keyId = this._id2key.Count;
					this._key2Id.Add(key, keyId);
					this._id2key.Add(key);
				}
				return keyId;
			}

			public SerializationID GetIdKey(int id)
			{
				if (id >= 0 && id < this._id2key.Count)
				{
					return this._id2key[id];
				}
				return null;
			}

			/// <summary>
			/// Returns names in id order, which is the order the reader re-registers them in to
			/// reproduce the same ids.
			/// </summary>
			public IEnumerable<string> GetOrderedKeyNames()
			{
				return from k in this._id2key
				select k.Name;
			}

			private readonly Dictionary<SerializationID, int> _key2Id = new Dictionary<SerializationID, int>();

			private readonly List<SerializationID> _id2key = new List<SerializationID>();
		}
	}
}
