using System;
using System.Collections.Generic;
using System.Linq;
using Base.Achievements;

namespace PhoenixPoint.Common.Core
{
	/// <summary>
	/// An achievement done once Max different values have been met.
	/// </summary>
	public class StringListAchievement : Achievement
	{
		public StringListAchievement(string id) : base(id)
		{
		}

		public int Max { get; set; }

		private List<string> Values
		{
			get
			{
				if (!(base.Progress is List<string> values))
				{
					values = base.Progress is IEnumerable<object> stored ? stored.OfType<string>().ToList() : new List<string>();
					base.Progress = values;
				}
				return values;
			}
		}

		public bool Contains(string value)
		{
			return Values.Contains(value);
		}

		/// <summary>
		/// False when the value was already met.
		/// </summary>
		public bool AddNotContained(string value)
		{
			if (Contains(value))
			{
				return false;
			}

			Values.Add(value);
			return true;
		}

		/// <summary>
		/// A copy, so the stored value differs from the one read and the store sees the change.
		/// </summary>
		public override object GetProgressToStore()
		{
			return new List<string>(Values);
		}

		public override bool Completed => Max > 0 && Values.Count >= Max;

		public override int NormalizedProgress
		{
			get => Max > 0 ? Math.Min(100, Values.Count * 100 / Max) : 0;
			set { }
		}
	}
}
