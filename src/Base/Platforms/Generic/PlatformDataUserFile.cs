/*
 * Keeps save files in a per-user folder, optionally inside a platform folder, by overriding the
 * root path; Init sets both names before base.Init creates that directory.
 */
using Base.Utils.GameConsole;
using UnityEngine;

namespace Base.Platforms.Generic {
  public class PlatformDataUserFile : PlatformDataFile {
    public const string UnknownUsername = "LocalData";
    public string UserName { get; private set; } = UnknownUsername;

    public string PlatformName { get; private set; }

    public void Init(string platformDir, string userDir) {
      if (!string.IsNullOrWhiteSpace(userDir))
        UserName = userDir;
      PlatformName = platformDir;
      base.Init();
    }
    
    
    public override string GetFilePathRoot() {
      return PlatformName == null
        ? Application.persistentDataPath + "/" + UserName
        : Application.persistentDataPath + "/" + PlatformName + "/" + UserName;
    }
  }
}
