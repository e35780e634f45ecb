/*
 * Keeps a running log of scans completed by the viewer faction and answers per-site questions over
 * it. Init can seed the log from earlier entries, then stores the level and subscribes to that
 * faction's scan-completed event. Uninit removes the handler through the stored level, so Init
 * must run first. Entries are only ever appended, so list order is completion order.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using PhoenixPoint.Geoscape.Entities;
using static PhoenixPoint.Geoscape.Entities.GeoScanner;

namespace PhoenixPoint.Geoscape.Levels;

public class GeoscapeScannerHistory : MonoBehaviour
{
    public List<ScannerHistoryData> HistoryData { get; private set; } = new List<ScannerHistoryData>();

    private GeoLevelController _level;

    public void Init(GeoLevelController level, IEnumerable<ScannerHistoryData> data = null)
    {
        if (data != null)
        {
            // Copies the given entries instead of keeping the caller's sequence.
            HistoryData = new List<ScannerHistoryData>(data);
        }

        _level = level;

        _level.ViewerFaction.ScannerCompletedScan += OnScanCompleted;
    }

    public void Uninit()
    {
        _level.ViewerFaction.ScannerCompletedScan -= OnScanCompleted;
    }

    private void OnScanCompleted(GeoFaction controller, GeoScanner scanner)
    {
        LogHistoryData(scanner);
    }

    private void LogHistoryData(GeoScanner scanner)
    {
        // IsMaxRange takes the scanner's Completed flag, and Time is the site clock's value when
        // the event fires.
        HistoryData.Add(new ScannerHistoryData()
        {
            Site = scanner.Location,
            Range = scanner.Scanner.Range.Range.Value,
            Time = scanner.Location.Timing.Now,
            IsMaxRange = scanner.Completed
        });
    }

    public bool HasScannedBefore(GeoSite site)
    {
        return HistoryData.Any(t => t.Site == site);
    }

    public ScannerHistoryData GetLatestScan(GeoSite site)
    {
        // Entries are appended in completion order, so the last match is the newest scan. With no
        // match, the default value is returned.
        return HistoryData.LastOrDefault(t => t.Site == site);
    }

    public IEnumerable<ScannerHistoryData> GetAllScansOfSite(GeoSite site)
    {
        return HistoryData.Where(t => t.Site == site);
    }
}
