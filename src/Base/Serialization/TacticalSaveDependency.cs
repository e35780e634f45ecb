/*
 * Records which geoscape save and which restart save a tactical save depends on, as two serialized
 * string names compared by value.
 */
using System;
using Base.Serialization.General;

namespace Base.Serialization
{
	[SerializeType]
	public struct TacticalSaveDependency
	{
		[SerializeMember]
		public string CorrespondingGeoscapeSave;

		[SerializeMember]
		public string CorrespondingRestartSave;

		/// <summary>
		/// True only when both names are null or empty; one set name makes the dependency
		/// non-empty.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				if (string.IsNullOrEmpty(CorrespondingGeoscapeSave))
				{
					return string.IsNullOrEmpty(CorrespondingRestartSave);
				}
				return false;
			}
		}

		public void Clear()
		{
			// Whitespace-only names are cleared without logging.
			if (!string.IsNullOrWhiteSpace(CorrespondingGeoscapeSave))
			{
				UnityEngine.Debug.Log((object)"SAVE OPERATION:CorrespondingGeoscapeSave is now null");
			}
			if (!string.IsNullOrWhiteSpace(CorrespondingRestartSave))
			{
				UnityEngine.Debug.Log((object)"SAVE OPERATION:CorrespondingRestartSave is now null");
			}
			CorrespondingGeoscapeSave = null;
			CorrespondingRestartSave = null;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is TacticalSaveDependency))
			{
				return false;
			}
			TacticalSaveDependency other = (TacticalSaveDependency)obj;
			// Ordinal comparison, so null and "" differ here even though both count as empty and
			// both hash to 0.
			if (CorrespondingGeoscapeSave == other.CorrespondingGeoscapeSave)
			{
				return CorrespondingRestartSave == other.CorrespondingRestartSave;
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Summing makes swapped names, such as (A, B) and (B, A), hash alike while Equals
			// tells them apart.
			int hashCode = 0;
			if (!string.IsNullOrEmpty(CorrespondingGeoscapeSave))
			{
				hashCode += CorrespondingGeoscapeSave.GetHashCode();
			}
			if (!string.IsNullOrEmpty(CorrespondingRestartSave))
			{
				hashCode += CorrespondingRestartSave.GetHashCode();
			}
			return hashCode;
		}

		/// <summary>
		/// Goes through Equals(object), which boxes the right operand.
		/// </summary>
		public static bool operator ==(TacticalSaveDependency obj1, TacticalSaveDependency obj2)
		{
			return obj1.Equals(obj2);
		}

		public static bool operator !=(TacticalSaveDependency obj1, TacticalSaveDependency obj2)
		{
			return !(obj1 == obj2);
		}
	}
}
