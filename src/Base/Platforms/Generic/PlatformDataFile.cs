/*
 * Stores save records as files under a Savegames folder in Unity's persistent data path, one file
 * per record name. Init creates that folder, and each record method maps a name to a path through
 * GetFilePath. Results go to callbacks that run before the method returns: open failures as a null
 * stream, and delete or move failures as false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base.Utils.Dbg;
using Base.Utils.GameConsole;
using UnityEngine;

namespace Base.Platforms.Generic {
  public class PlatformDataFile : PlatformData
  {
    public override void Init()
    {
      base.Init();
      Directory.CreateDirectory(GetFilePathRoot());
    }

    public override string GetFilePathRoot()
    {
      // Subclasses override this root; Init and GetFilePath both use it, so an override moves
      // every record.
      return Application.persistentDataPath + "/Savegames";
    }

    public string GetFilePath(string name)
    {
      return GetFilePathRoot() + "/" + name;
    }

    public override bool HasRecord(string name)
    {
      return File.Exists(this.GetFilePath(name));
    }

    public override void OpenRecord(string name, OpenMode mode, Action<Stream> streamAvailable)
    {
      var filepath = this.GetFilePath(name);
      try
      {
        FileMode fileMode;
        FileAccess fileAccess;
        switch (mode)
        {
          case OpenMode.Read:
            fileMode = FileMode.Open;
            fileAccess = FileAccess.Read;
            break;
          case OpenMode.Write:
            // Create truncates an existing file, so a write replaces the whole record.
            fileMode = FileMode.Create;
            fileAccess = FileAccess.Write;
            break;
          default:
            throw new System.ArgumentException("Invalid OpenMode in OpenRecord()");
        }
        var file = new FileStream(filepath, fileMode, fileAccess);
        // The stream is handed over open; it is meant to be closed later through CloseStream.
        streamAvailable(file);
      }
      catch (Exception e)
      {
        Diag.LogError($"Error opening file record {filepath}: {e}");
        // Any failure reaches the callback as null, including a missing file in Read mode and the
        // invalid-mode exception above.
        streamAvailable(null);
      }
    }
    
    // Closes the Stream opened from OpenRecord, optionally flushing it before retruning a bool indicating result
    public override void CloseStream(Stream stream, bool flush, Action<bool> streamClosed) {
      if (flush)
        stream.Flush();
      stream.Close();
      streamClosed(true);
    }

    public override void DeleteRecord(string name, Action<bool> deleteComplete)
    {
      var filepath = this.GetFilePath(name);
      try
      {
        File.Delete(filepath);
        deleteComplete?.Invoke(true);
      }
      catch (Exception e)
      {
        Diag.LogException(e, "Error while trying to delete file record at " + filepath);
        deleteComplete?.Invoke(false);
      }
    }

    public override void MoveRecord(string srcName, string dstName, Action<bool> moveComplete) {
      var srcPath = this.GetFilePath(srcName);
      var dstPath = this.GetFilePath(dstName);
      try {
        // File.Move throws when the destination exists, so an existing record at dstName is
        // deleted first; if the move then fails, that record is already gone.
        if (File.Exists(dstPath))
          File.Delete(dstPath);
        File.Move(srcPath, dstPath);
        moveComplete?.Invoke(true);
      }
      catch (Exception e) {
        Diag.LogException(e, "Error trying to move file " + srcPath + " to destination " + dstPath);
        moveComplete?.Invoke(false);
      }
    }
    
    // Called to return information about all records available
    public override void GetRecords(Action<List<RecordInfo>> recordsAvailable)
    {
      // Lists only files directly in the root, with Size set to the file length in bytes.
      var records = new DirectoryInfo(this.GetFilePathRoot()).EnumerateFiles()
                    .Select(fi => new RecordInfo { Name = fi.Name, Size = (ulong)fi.Length }).ToList();
      recordsAvailable(records);
    }

    public override PlatformData.AvailableOptions GetAvailableOptions() {
      return AvailableOptions.PC_Options;
    }
  }
}
