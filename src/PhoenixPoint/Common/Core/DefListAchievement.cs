using System.Collections.Generic;
using System.Linq;
using Base.Achievements;
using Base.Defs;

namespace PhoenixPoint.Common.Core
{
	/// <summary>
	/// An achievement done once each of the allowed defs has been met.
	/// </summary>
	public class DefListAchievement : Achievement
	{
		public DefListAchievement(string id) : base(id)
		{
		}

		public List<BaseDef> AllowedValues { get; set; } = new List<BaseDef>();

		private List<BaseDef> Values
		{
			get
			{
				if (!(base.Progress is List<BaseDef> values))
				{
					values = base.Progress is IEnumerable<object> stored ? stored.OfType<BaseDef>().ToList() : new List<BaseDef>();
					base.Progress = values;
				}
				return values;
			}
		}

		/// <summary>
		/// False when the def was already met.
		/// </summary>
		public bool AddNotContained(BaseDef def)
		{
			if (Values.Contains(def))
			{
				return false;
			}

			Values.Add(def);
			return true;
		}

		/// <summary>
		/// A copy, so the stored value differs from the one read and the store sees the change.
		/// </summary>
		public override object GetProgressToStore()
		{
			return new List<BaseDef>(Values);
		}

		public override bool Completed => AllowedValues.Count > 0 && AllowedValues.All(Values.Contains);

		public override int NormalizedProgress
		{
			get => AllowedValues.Count > 0 ? AllowedValues.Count(Values.Contains) * 100 / AllowedValues.Count : 0;
			set
			{
				if (value >= 100)
				{
					Values.AddRange(AllowedValues.Where(v => !Values.Contains(v)));
				}
			}
		}
	}
}
