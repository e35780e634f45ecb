/*
 * Keeps one TacticalAbilityReport per actor, creating each on first request. Clear detaches every
 * report's status handler before dropping the reports.
 */
using System.Collections.Generic;
using Base.Entities.Statuses;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	public class TacticalAbilityReportContainer
	{
		private Dictionary<TacticalActor, TacticalAbilityReport> _reports = new Dictionary<TacticalActor, TacticalAbilityReport>();

		public IEnumerable<TacticalAbilityReport> Reports => _reports.Values;

		public TacticalAbilityReport GetCreateAbilityReport(TacticalActor actor)
		{
			if (!_reports.TryGetValue(actor, out var value))
			{
				value = new TacticalAbilityReport(actor);
				_reports[actor] = value;
			}
			return value;
		}

		/// <summary>
		/// Returns null when the actor has no report; RaiseSoldierShootingEvents treats that as a
		/// miss.
		/// </summary>
		public TacticalAbilityReport TryFindAbilityReport(TacticalActor actor)
		{
			_reports.TryGetValue(actor, out var value);
			return value;
		}

		public void Clear()
		{
			foreach (TacticalAbilityReport report in Reports)
			{
				report.UnsubscribeFromEvents();
			}
			_reports.Clear();
		}
	}
}
