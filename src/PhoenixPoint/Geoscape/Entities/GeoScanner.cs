/*
 * Places a faction's scanner on the geoscape and grows its scan range in a straight line from the
 * def's starting range to the maximum over ExpansionTimeHours, after which it finishes and
 * destroys itself. OnEnterPlay hooks the scan component, sets or restores the end date, and starts
 * Expand on Timing each frame while that date lies ahead. Expand interpolates the range until the
 * end date, then snaps to the maximum and calls CompleteScan. Revealed sites are counted through
 * the component's event. The end date, owner, location and count go into instance data, so a
 * loaded scanner resumes mid-expansion.
 */
using System;
using Base.Audio;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Serialization.General;
using Base.UI;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Geoscape.View;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities;

[SerializeType(InheritCustomCreateFrom = typeof(GeoActor))]
public class GeoScanner : GeoActor
{
	[SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
	public class GeoScannerInstanceData : ActorInstanceData
	{
		/// <summary>
		/// Absolute time at which expansion ends, not a duration.
		/// </summary>
		public TimeUnit ExpansionEndDate;

		public PPFactionDef Owner;

		public GeoSite Location;

		/// <summary>
		/// Sites revealed so far, so the count survives a save before the scan finishes.
		/// </summary>
		public int SitesRevealed;
	}

	[SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeAll)]
	public class ScannerHistoryData
	{
		public TimeUnit Time;

		public GeoSite Site;

		public float Range;

		public bool IsMaxRange;
	}

	[SerializeField]
	private TimeUnit _targetExpansionDate;

	/// <summary>
	/// Handle of the running Expand callback, or null when none is scheduled.
	/// </summary>
	private IUpdateable _expansionUpdateabe;

	private int _sitesRevealed;

	private GeoScannerInstanceData gvData;

	public GeoScannerDef ScannerDef => this.Def<GeoScannerDef>();

	public override Transform Surface { get; protected set; }

	public GeoFaction Owner { get; set; }

	public GeoSite Location { get; set; }

	/// <summary>
	/// The faction's modifier scales the def's maximum: for example, 100 with a modifier of 1.5
	/// gives 150. Without modifiers the factor is 1.
	/// </summary>
	public EarthUnits MaxRange => ScannerDef.MaximumRange * (Owner.FactionStatModifiers?.ScannerRangeModifier ?? 1f);

	public bool Completed { get; private set; }

	public event Action<GeoScanner> OnScanCompleted;

	public override bool IsSpawned => true;

	public GeoScanComponent Scanner { get; private set; }

	public override void Initialize()
	{
		base.Initialize();
		Surface = PivotTransform.Find("GlobeOffset");
	}

	private NextUpdate Expand(Timing time)
	{
		if (time.Now < _targetExpansionDate)
		{
			UpdateExpansionRange(time);
			return NextUpdate.NextFrame;
		}
		// Sets the exact maximum, because the last interpolated frame can fall just short of it.
		Scanner.Range.Range = MaxRange;
		// Cleared so OnExitPlay does not try to stop an update that has already returned Never.
		_expansionUpdateabe = null;
		CompleteScan();
		return NextUpdate.Never;
	}

	private void CompleteScan()
	{
		Completed = true;
		this.OnScanCompleted?.Invoke(this);
		AmplitudeWebClient instance = AmplitudeWebClient.Instance;
		if (instance.Enabled)
		{
			instance.OnScanFinish(_sitesRevealed);
		}
		Location.GeoLevel.AchievmentTracker.ScannerProgress();
		ActorSpawner.DestroyActor(this);
	}

	private void UpdateExpansionRange(Timing time)
	{
		// t is the elapsed share of the expansion time. With 12 hours in total and 3 left, t is
		// 0.75, and the default 10 to 100 range becomes 77.5. Mathf.Lerp clamps t to the range 0
		// to 1.
		float t = 1f - (float)((_targetExpansionDate - time.Now) / TimeUnit.FromHours(ScannerDef.ExpansionTimeHours));
		float expandedRange = Mathf.Lerp(ScannerDef.StartingRange.Value, MaxRange.Value, t);
		Scanner.Range.Range = new EarthUnits(expandedRange);
	}

	protected override void OnEnterPlay()
	{
		base.OnEnterPlay();
		Scanner = GetComponent<GeoScanComponent>();
		Scanner.OnSiteRevealed += OnSiteRevealed;
		// When the owner has this modifier, alien bases join the site types the scan component
		// looks for.
		if (Owner.FactionStatModifiers != null && Owner.FactionStatModifiers.ScannerCanRevelAlienBases)
		{
			Scanner.SitesToFind.Add(GeoSiteType.AlienBase);
		}
		// A zero end date means a fresh scanner rather than a loaded one, so expansion starts now.
		if (_targetExpansionDate == TimeUnit.Zero)
		{
			Scanner.Range.Range = ScannerDef.StartingRange;
			_targetExpansionDate = base.Timing.Now + TimeUnit.FromHours(ScannerDef.ExpansionTimeHours);
		}
		else
		{
			// A loaded scanner starts again at the range that matches the time that has passed.
			UpdateExpansionRange(base.Timing);
		}
		if (_targetExpansionDate > base.Timing.Now)
		{
			_expansionUpdateabe = base.Timing.Start(Expand, NextUpdate.NextFrame);
		}
		Owner.RegisterScanner(this);
	}

	public override void OnExitPlay()
	{
		// Fetches the component again before unsubscribing, so the handler added in OnEnterPlay is
		// removed.
		Scanner = GetComponent<GeoScanComponent>();
		Scanner.OnSiteRevealed -= OnSiteRevealed;
		_expansionUpdateabe?.Stop();
		_expansionUpdateabe = null;
		Owner.UnregisterScanner(this);
		base.OnExitPlay();
	}

	private void OnSiteRevealed(GeoSite revealedSite)
	{
		_sitesRevealed++;
	}

	public override void ProcessInstanceData(ActorInstanceData data)
	{
		base.ProcessInstanceData(data);
		GeoScannerInstanceData geoScannerInstanceData = (GeoScannerInstanceData)data;
		_targetExpansionDate = geoScannerInstanceData.ExpansionEndDate;
		Owner = base.GeoLevel.GetFaction(geoScannerInstanceData.Owner);
		Location = geoScannerInstanceData.Location;
		_sitesRevealed = geoScannerInstanceData.SitesRevealed;
	}

	protected override void RecordInstanceData(ActorInstanceData data)
	{
		base.RecordInstanceData(data);
		GeoScannerInstanceData geoScannerInstanceData = (GeoScannerInstanceData)data;
		geoScannerInstanceData.ExpansionEndDate = _targetExpansionDate;
		geoScannerInstanceData.Owner = Owner.Def.PPFactionDef;
		geoScannerInstanceData.Location = Location;
		geoScannerInstanceData.SitesRevealed = _sitesRevealed;
	}
}
