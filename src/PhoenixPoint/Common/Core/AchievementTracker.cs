using System;
using Base.Achievements;
using Base.Core;
using Base.Platforms;
using UnityEngine;

namespace PhoenixPoint.Common.Core
{
	/// <summary>
	/// Game component that keeps achievement progress. Progress lives in the user's options, one
	/// value per achievement id, so it follows the signed-in user. Each GetAchievement call builds
	/// the achievement from what is stored; StoreAchievementProgress writes it back.
	/// </summary>
	public class AchievementTracker : MonoBehaviour
	{
		private const string OptionsKeyPrefix = "Achievement.";

		private OptionsComponent _options;

		public void Init(PlatformComponent platformComponent, OptionsComponent options)
		{
			_options = options;
		}

		/// <summary>
		/// Returns null while the tracker is not running (before Init or after Finish).
		/// </summary>
		public T GetAchievement<T>(string id) where T : Achievement
		{
			if (_options == null)
			{
				return null;
			}

			var achievement = (T)Activator.CreateInstance(typeof(T), id);
			var stored = _options.Options.GetValue(OptionsKeyPrefix + id);
			if (stored != null)
			{
				achievement.Progress = stored;
			}
			achievement._OldNormalizedProgress = achievement.NormalizedProgress;
			return achievement;
		}

		public void StoreAchievementProgress(Achievement achievement)
		{
			if (_options == null || achievement == null)
			{
				return;
			}

			_options.Options.SetValue(OptionsKeyPrefix + achievement.Id, achievement.GetProgressToStore());
			if (achievement.NormalizedProgress != achievement._OldNormalizedProgress)
			{
				Debug.Log($"Achievement {achievement.Id} progress: {achievement.NormalizedProgress}%");
				achievement._OldNormalizedProgress = achievement.NormalizedProgress;
			}
		}

		public void Finish()
		{
			_options = null;
		}
	}
}
