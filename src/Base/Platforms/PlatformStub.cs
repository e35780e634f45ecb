/*
 * Minimal platform named PC that sets up only file-based save data in Init and creates no
 * entitlement handler.
 */
using Base.Platforms.Generic;
using UnityEngine;

namespace Base.Platforms {
  public class PlatformStub : Platform {
    protected PlatformDataFile _platformData;
    public override string Name => "PC";

    public override void Init() {
      base.Init();
      this._platformData = new PlatformDataFile();
      this._platformData.Init();
    }

    public override PlatformData GetPlatformData()
    {
      return (PlatformData) this._platformData;
    }
  }
}
