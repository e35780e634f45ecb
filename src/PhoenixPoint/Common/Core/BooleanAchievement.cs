using Base.Achievements;

namespace PhoenixPoint.Common.Core
{
	/// <summary>
	/// An achievement that is either done or not.
	/// </summary>
	public class BooleanAchievement : Achievement
	{
		public BooleanAchievement(string id) : base(id)
		{
		}

		public new bool Progress
		{
			get => base.Progress is bool done && done;
			set => base.Progress = value;
		}

		public override bool Completed => Progress;

		public override int NormalizedProgress
		{
			get => Progress ? 100 : 0;
			set => Progress = value >= 100;
		}
	}
}
