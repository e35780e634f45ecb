using System;
using System.Collections.Generic;
using System.IO;
using Base.UI;
using Base.UI.MessageBox;
using UnityEngine;
using Base.Core;
using Base.Utils;
using I2.Loc;

namespace Base.Platforms
{
    /// <summary>
    ///     Platform-specific implementation class for writing and reading structured user data (eg. game progress, options, save games, etc.).
    ///     If save data needs to be backed/up for cloud or external storage, that's up to the platform implementation, and not to the game itself.
    ///     Implementation specific details:
    ///         - WinUWP, WinAEGS, XBox1: seek across write and read operations within a record don't work! make sure to seek to the proper position 
    ///             before every read/write operation
    /// </summary>
    public abstract class PlatformData
    {
        [Flags]
        public enum OpenMode
        {
            Read = 1 << 0,
            Write = 1 << 1
        }

        public enum AvailableOptions
        {
            PC_Options,
            XBox_Options,
            UWP_Options
        }

        public struct RecordInfo
        {
            public string Name;
            public ulong Size;
        }

        public abstract bool HasRecord(string name);
        public abstract void OpenRecord(string name, OpenMode mode, Action<Stream> streamAvailable);
        public abstract void CloseStream(Stream stream, bool flush, Action<bool> streamClosed);
        public abstract void DeleteRecord(string name, Action<bool> deleteComplete);
        public abstract void GetRecords(Action<List<RecordInfo>> recordsAvailable);
        public abstract void MoveRecord(string srcName, string dstName, Action<bool> moveComplete);

        public abstract AvailableOptions GetAvailableOptions();

        public virtual void Init() { }

        /// <summary>
        ///     Indicate which path root should be used as the location where the records should be backed up to / retrieved from. 
        ///     If it returns null, records themselves are stored locally and no backup should be attempted.
        /// </summary>
        /// <returns></returns>
        public virtual string GetFilePathRoot() { return null; }

        public bool FileBased => GetFilePathRoot() != null;

        public IEnumerator<NextUpdate> OpenAndReturnRecord(string name, OpenMode mode, ByRef<Stream> result)
        {
            return Platform.WaitCallbackCrt(cb => OpenRecord(name, mode, cb), result);
        }

        public IEnumerator<NextUpdate> CloseStream(Stream stream, bool flush, ByRef<bool> result)
        {
            return Platform.WaitCallbackCrt(cb => CloseStream(stream, flush, cb), result);
        }

        public IEnumerator<NextUpdate> DeleteRecord(string name, ByRef<bool> result)
        {
            return Platform.WaitCallbackCrt(cb => DeleteRecord(name, cb), result);
        }

        public IEnumerator<NextUpdate> GetRecords(ByRef<List<RecordInfo>> result)
        {
            return Platform.WaitCallbackCrt(GetRecords, result);
        }

        public IEnumerator<NextUpdate> MoveRecord(string srcName, string dstName, ByRef<bool> result)
        {
            return Platform.WaitCallbackCrt(cb => MoveRecord(srcName, dstName, cb), result);
        }

        /// <summary>
        /// Opens the record, runs the operation on its stream, then closes it. The stream is
        /// flushed only in Write mode. On any failure, success is left false.
        /// </summary>
        public IEnumerator<NextUpdate> WithRecord(string recordName, OpenMode mode, Func<Stream, IEnumerator<NextUpdate>> operation, ByRef<bool> success, bool showPopupOnWriteError = true)
        {
            // If an exception happens here, make sure to propagate it upstream and not handle it further as potential retries
            // will require recreating the record streams
            Timing.CurrentUpdateable.CatchException = (upd, ex) =>
            {
                Debug.LogError($"Error when accessing {recordName} in mode {mode}: {ex.Message}, stack: {ex.StackTrace}");
                success.Value = false;
                // A non-short-circuit AND, equivalent here to a logical AND. Only write failures
                // raise the options-write error box, and only when the caller did not suppress it.
                if(mode == OpenMode.Write & showPopupOnWriteError)
                {
                    var ukChar = I2.Loc.LocalizationManager.GetTranslation("KEY_OPTIONS_ERROR_OPTIONS_WRITE");
                    GameUtl.GetMessageBox().ShowModal(
                        ukChar, MessageBoxIcon.Error, MessageBoxButtons.OK, null, this, MessageBox.DialogMode.DialogBox);
                }
                return UpdateableExceptionAction.CatchException;
            };

            var stream = new ByRef<Stream>();
            yield return Timing.Current.Call(OpenAndReturnRecord(recordName, mode, stream));

            if (stream.Value != null)
            {
                yield return Timing.Current.Call(operation(stream.Value));
                // The close result becomes the overall success, so a failed close fails the whole
                // access even if the operation ran.
                yield return Timing.Current.Call(CloseStream(stream.Value, mode == OpenMode.Write, success));
                Debug.Log($"Accessing {recordName} in mode {mode}: completed successfully!");
            }
            else
            {
                // A null stream means the record could not be opened, so the operation is never
                // run.
                success.Value = false;
                Debug.LogError($"Accessing {recordName} in mode {mode}: failed without exception!");
            }
        }
    }
}
