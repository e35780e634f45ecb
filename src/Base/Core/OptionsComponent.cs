/*
 * Holds the game's option values in a NamedValueStore and saves and loads them as one dictionary
 * record through the platform data layer. Initialize fills defaults from the def and stamps
 * @Version; names starting with @ are reserved and survive ClearOptions and loads. With SaveOnSet
 * on, a change only marks the options dirty and Update starts one save on the next frame. Loading
 * and saving are coroutines run on Timing, and the first successful load or save raises
 * OnOptionsLoaded.
 */
using Base.Defs;
using Base.Platforms;
using Base.Serialization;
using Base.Serialization.General;
using Base.UI.MessageBox;
using Base.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using I2.Loc;
using UnityEngine;

namespace Base.Core
{
  [DefaultExecutionOrder(-100)]
  public class OptionsComponent : DefineableBehavior
  {
    public OptionsComponentDef OptionsComponentDef => this.Def<OptionsComponentDef>();
    
    public readonly NamedValueStore Options = new NamedValueStore();

    protected Platform _platform;

    public Platform Platform => _platform ?? (_platform = GameUtl.GameComponent<PlatformComponent>().Platform);

    public PlatformData PlatformData => Platform.GetPlatformData();

    public SerializationComponent SerializationComponent { get; protected set; }
    public Serializer Serializer => SerializationComponent.Serializer;

    public Timing Timing { get; protected set; }

    // Added for deferred saving
    public bool SaveOnSet { get; set; }

    public string OptionsRecordName = "Options.jopt";
    public bool PlayedGameIntro { get; set; }

    /// <summary>
    /// This is called when options values are updated,
    /// </summary>
    public Action OnOptionsLoaded;

    public const int Version = 1;
    public bool InitialOptionsLoaded { get; private set; }

    public override void Initialize()
    {
      base.Initialize();
      SerializationComponent = GameUtl.GameComponent<SerializationComponent>();
      Timing = SerializationComponent.GetComponent<TimeSource>().Timing;

      foreach(var def in OptionsComponentDef.DefaultOptionValues())
        Options.SetValue(def.Key, def.Value);
      // Set after the defaults so no default can replace the version stamp that saves write and
      // loads check.
      Options.Set("@Version", Version);

      Options.OnValueChangedEvent += OnOptionChanged;
    }

    private bool ReservedName(string name)
    {
      return name.StartsWith("@");
    }

    public void ClearOptions()
    {
      // Disable save on set just until reset, then restore.
      bool _saveOnSet = SaveOnSet;
      SaveOnSet = false;
      List<string> removeKeys = Options.Values.Keys.Where(k => !ReservedName(k)).ToList();
      foreach (var key in removeKeys)
        Options.Values.Remove(key);
      SaveOnSet = _saveOnSet;
    }

    // This state is for handling deferred saving of options,
    // Instead of saving options on each SetNameValue call, we set this state and dont
    // save until screen up save is performed.
    bool _hasUnsavedChanges;

    private void OnOptionChanged(string name, object newVal, object prevVal)
    {
      // Changes made while SaveOnSet is off, such as during loads, never mark the options dirty.
      if (SaveOnSet)
        _hasUnsavedChanges = true;
    }

    private void Update()
    {
      if (_hasUnsavedChanges)
      {
        // Mark save as clean
        _hasUnsavedChanges = false;
        StartSaveOptions();
      }
    }

    IEnumerator<NextUpdate> LoadOptionsCrt(Stream stream, ByRef<bool> success)
    {
      success.Value = false;
      ByRef<IEnumerable<object>> res = new ByRef<IEnumerable<object>>();
      var timeSlice = new TimeSlice( SerializationComponent.SerializeTimeSlice);
      yield return Timing.Current.Call(Serializer.Read(res, timeSlice, Path.GetExtension(OptionsRecordName), stream, false));

      // The record must deserialize to a dictionary as its first object; anything else leaves
      // success false.
      var loadedOptions = res.Value?.FirstOrDefault() as Dictionary<string, object>;
      if (loadedOptions == null)
        yield break;

      // Version is an integer property
      loadedOptions.TryGetValue("@Version", out var verObj);
      // A missing or non-integer @Version, or a def that rejects the loaded version, aborts before
      // any value is applied; the def sees the dictionary first and may edit it.
      if (!(verObj is int loadedVersion) 
        || !OptionsComponentDef.OptionValuesLoaded(loadedOptions, Version, loadedVersion))
        yield break;

      bool _saveOnSet = SaveOnSet;
      SaveOnSet = false;
      // Reserved keys from the file are skipped, so the in-memory @Version stays the current
      // Version.
      foreach (var kv in loadedOptions.Where(o => !ReservedName(o.Key)))
      {
        Options.SetValue(kv.Key, kv.Value);
      }
      SaveOnSet = _saveOnSet;

      success.Value = true;
    }

    public IEnumerator<NextUpdate> LoadOptions(ByRef<bool> success)
    {
      if (!PlatformData.HasRecord(OptionsRecordName))
      {
        success.Value = false;
        yield break;
      }

      ByRef<bool> optionsRead = new ByRef<bool>();
      yield return Timing.Current.Call(PlatformData.WithRecord(OptionsRecordName, PlatformData.OpenMode.Read,
          stream => LoadOptionsCrt(stream, optionsRead), success));

      // success was handed to WithRecord and is ANDed with the read result, so a false from either
      // side leaves it false.
      success.Value &= optionsRead.Value;

      if (success.Value)
      {
        InitialOptionsLoaded = true;
        OnOptionsLoaded?.Invoke();
      }
    }

    IEnumerator<NextUpdate> SaveOptionsCrt(Stream stream, ByRef<bool> success)
    {
      TimeSlice timeSlice = new TimeSlice(SerializationComponent.SerializeTimeSlice);
      // Writes the whole Options.Values dictionary, reserved keys included, which is how @Version
      // reaches the file.
      return Serializer.Write(Global.Enumerate(Options.Values), Path.GetExtension(OptionsRecordName), stream, false, success, timeSlice);
    }

    public IEnumerator<NextUpdate> SaveOptions(ByRef<bool> success)
    {
      // Brackets the write in a critical operation; the closing call runs after the write on both
      // the success and failure paths.
      Platform.CriticalOperation(true);

      ByRef<bool> optionsWritten = new ByRef<bool>();

      yield return Timing.Current.Call(PlatformData.WithRecord(OptionsRecordName, PlatformData.OpenMode.Write,
        stream => SaveOptionsCrt(stream, optionsWritten), success, false));

      success.Value &= optionsWritten.Value;

      if (!optionsWritten.Value)
      {
        GameUtl.GetMessageBox().ShowModal(I2.Loc.LocalizationManager.GetTranslation("KEY_OPTIONS_ERROR_OPTIONS_SAVE"), MessageBoxIcon.Error,
          MessageBoxButtons.OK, null, this);
      }
      else if (!InitialOptionsLoaded)
      {
        InitialOptionsLoaded = true;
        OnOptionsLoaded?.Invoke();
      }

      Platform.CriticalOperation(false);
    }

    public void StartSaveOptions()
    {
      Timing.Start(SaveOptions(new ByRef<bool>()));
    }
  }
}
