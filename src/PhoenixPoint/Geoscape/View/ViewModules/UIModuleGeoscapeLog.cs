/*
 * Fills a log panel with the newest geoscape log entries, newest first and at most Limit of them,
 * and raises CloseEventHandler when its close button is clicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.UI;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.View.ViewControllers;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
  public class UIModuleGeoscapeLog : UIModuleBehavior
  {
    public int Limit = 200;
    [LinkableUIAsset]
    public GeoscapeLogEntryController EntryPrefab;
    [LinkableUIAsset]
    public RectTransform Container;
    [LinkableUIAsset]
    public PhoenixGeneralButton CloseButton;
    public Action CloseEventHandler;

    private void Awake() => this.CloseButton.BaseButton.onClick.AddListener(Close);

    public void Init(GeoscapeViewContext context)
    {
      // The controller count is the smaller of the entry count and Limit. For example, 250 entries
      // with Limit 200 gives 200 controllers.
      List<GeoscapeLogEntryController> controllers = UIUtil.EnsureActiveComponentsInContainer(this.Container.transform, this.EntryPrefab, Math.Min(context.Level.Log.Entries.Count<GeoscapeLogEntry>(), this.Limit)).ToList<GeoscapeLogEntryController>();
      // Reversing before Take makes index 0 the latest entry and keeps at most Limit entries,
      // matching the count requested above.
      List<GeoscapeLogEntry> newestEntries = context.Level.Log.Entries.Reverse<GeoscapeLogEntry>().Take<GeoscapeLogEntry>(this.Limit).ToList<GeoscapeLogEntry>();
      for (int index = 0; index < controllers.Count; ++index)
        controllers[index].SetEntry(newestEntries[index]);
    }

    public void Close()
    {
      Action closeEventHandler = CloseEventHandler;
      if (closeEventHandler == null)
        return;
      closeEventHandler();
    }
  }
}
