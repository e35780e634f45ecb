using System;
using Base.Achievements;

namespace PhoenixPoint.Common.Core
{
	/// <summary>
	/// An achievement that counts up to Max. Example: 30 of Max 120 is 25 percent.
	/// </summary>
	public class NumberAchievement : Achievement
	{
		public NumberAchievement(string id) : base(id)
		{
		}

		public int Max { get; set; }

		/// <summary>
		/// A stored count of another number type (as loaded options give it) is read as an int.
		/// </summary>
		public new int Progress
		{
			get => base.Progress == null ? 0 : Convert.ToInt32(base.Progress);
			set => base.Progress = value;
		}

		public void Add(int amount)
		{
			Progress += amount;
		}

		public override bool Completed => Max > 0 && Progress >= Max;

		public override int NormalizedProgress
		{
			get => Max > 0 ? Math.Min(100, Progress * 100 / Max) : 0;
			set => Progress = Max * value / 100;
		}
	}
}
