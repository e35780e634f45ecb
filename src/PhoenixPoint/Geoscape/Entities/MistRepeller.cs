/*
 * Grows or shrinks a mist-clearing range around a geoscape actor as game time passes. Init takes
 * the actor's MistRange component, or instantiates one from the given def, and registers with the
 * map and the mist renderer. Uninit stops any growth and undoes both registrations. Changing
 * RangeIncrease or MaxRange runs UpdateMistRepeller, which starts a per-frame ExpansMistRepeller
 * callback only when the range can move.
 */
using System;
using System.Linq;
using Base.Core;
using Base.Defs;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities
{
	public class MistRepeller
	{
		private GeoActor _actor;

		private EarthUnits _rangeIncrease;

		private EarthUnits _maxRange;

		private GeoLevelController _level;

		public Action<MistRepeller> OnRepellerUpdated;

		/// <summary>
		/// Non-null only while a growth callback is scheduled, which keeps a second one from
		/// starting.
		/// </summary>
		private IUpdateable _mistRepellerExpansionUpdateabe;

		public GeoActor Actor => _actor;

		public GeoRangeComponent Range { get; private set; }

		public EarthUnits RangeIncrease
		{
			get
			{
				return _rangeIncrease;
			}
			set
			{
				if (!(_rangeIncrease == value))
				{
					_rangeIncrease = value;
					UpdateMistRepeller();
				}
			}
		}

		public EarthUnits MaxRange
		{
			get
			{
				return _maxRange;
			}
			set
			{
				if (!(_maxRange == value))
				{
					_maxRange = value;
					UpdateMistRepeller();
				}
			}
		}

		public void Init(GeoActor actor, GeoRangeComponentDef rangeComponentDef = null)
		{
			_actor = actor;
			Range = _actor.GetComponents<GeoRangeComponent>().FirstOrDefault((GeoRangeComponent r) => r.Type == GeoRangeComponentDef.RangeType.MistRange);
			if (Range == null)
			{
				Range = GameUtl.GameComponent<DefRepository>().Instantiate<GeoRangeComponent>(rangeComponentDef, actor.gameObject);
				Range.OnActorInitialized(actor);
				Range.OnActorEnteredPlay(actor);
			}
			Range.RangeIndicatorVisible = Range.Range.Value > 0f;
			Range.IncludeSelf = true;
			_level = GameUtl.LevelOf(actor.gameObject).GetComponent<GeoLevelController>();
			_level.Map.MistRepellers.Add(this);
			_level.MistRenderComponent?.RegisterMistRepeller(this);
		}

		public void Uninit()
		{
			_mistRepellerExpansionUpdateabe?.Stop();
			_mistRepellerExpansionUpdateabe = null;
			_level.Map.MistRepellers.Remove(this);
			_level.MistRenderComponent?.UnregisterMistRepeller(this);
		}

		private void UpdateMistRepeller()
		{
			Range.RangeIndicatorVisible = Range.Range.Value > 0f;
			// While growth runs, the callback rereads RangeIncrease and MaxRange every frame, so
			// new values still take effect.
			if (_mistRepellerExpansionUpdateabe != null)
			{
				return;
			}
			if (RangeIncrease.Value == 0f)
			{
				return;
			}
			if (RangeIncrease.Value < 0f && Range.Range.Value == 0f)
			{
				return;
			}
			// Growing but already at or past the cap snaps the range to MaxRange, which also
			// shrinks it when MaxRange was lowered.
			if (RangeIncrease.Value > 0f && Range.Range >= MaxRange)
			{
				Range.Range = MaxRange;
				return;
			}
			_mistRepellerExpansionUpdateabe = _actor.Timing.Start(ExpansMistRepeller, NextUpdate.NextFrame);
		}

		private NextUpdate ExpansMistRepeller(Timing time)
		{
			Range.RangeIndicatorVisible = Range.Range.Value > 0f;
			if (RangeIncrease.Value == 0f)
			{
				_mistRepellerExpansionUpdateabe = null;
				return NextUpdate.Never;
			}
			// The rate is per game day: 100 units per day over a 0.01-day frame adds 1 unit, and
			// the result is clamped between 0 and MaxRange.
			float rangeGrowth = (float)(RangeIncrease.Value * time.Delta.TimeSpan.TotalDays);
			float newRange = Range.Range.Value + rangeGrowth;
			newRange = Mathf.Min(newRange, MaxRange.Value);
			Range.Range = new EarthUnits(Mathf.Max(0f, newRange));
			OnRepellerUpdated?.Invoke(this);
			// Growth continues only while the range is strictly between zero and the cap.
			if (Range.Range.Value > 0f && Range.Range < MaxRange)
			{
				return NextUpdate.NextFrame;
			}
			_mistRepellerExpansionUpdateabe = null;
			return NextUpdate.Never;
		}
	}
}
