/*
 * Console commands save, load, list, convert and delete savegames. Saving, quick-saving and
 * quick-loading hand a SaveManager coroutine to the game's Timing. The other commands start
 * private coroutines on the TimeSource's Timing. Each of those coroutines first waits for
 * GetSavegames to fill a ByRef list, then picks the first entry whose Name equals the given name.
 * Conversion nests two record opens: the source record is wrapped in a reader chosen by its
 * extension, and the destination record in a writer chosen by the new one. A shared ByRef<bool>
 * carries the copy result back up, which decides whether the destination is deleted or the source
 * is renamed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base.Core;
using Base.Platforms;
using Base.Serialization.Streams;
using Base.Utils;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Levels.Params;

namespace Base.Serialization
{
    public static class SerializationCommands
    {
        [ConsoleCommand(Command="save_game", Description="(name) [file_extension] Save the current game state to a savegame with the specified name")]
        public static void SaveGame(IConsole console, string name, params string[] fileExt)
        {
            // FirstOrDefault yields null when the command is given no extension argument, so the
            // extension is optional.
            string extension = fileExt.FirstOrDefault<string>();
            PhoenixGame phoenixGame = GameUtl.GameComponent<PhoenixGame>();
            // The save runs as a coroutine, so the command returns before the save has finished.
            phoenixGame.Timing.Start(phoenixGame.SaveManager.SaveWithName(name, extension), null);
        }
        
        [ConsoleCommand(Command="quick_save", Description="Save the current game state to a savegame called quicksave")]
        public static void QuickSave(IConsole console)
        {
            PhoenixGame phoenixGame = GameUtl.GameComponent<PhoenixGame>();
            phoenixGame.Timing.Start(phoenixGame.SaveManager.QuickSave(), null);
        }

        [ConsoleCommand(Command = "quick_load", Description = "loads the quicksave")]
        public static void QuickLoad(IConsole console)
        {
            PhoenixGame phoenixGame = GameUtl.GameComponent<PhoenixGame>();
            phoenixGame.Timing.Start(phoenixGame.SaveManager.QuickLoad(true), null);
        }

        [ConsoleCommand(Command="load_game", Description="(name) Load the saved game state from a savegame with the specified name")]
        public static void LoadGame(IConsole console, string name)
        {
            // The lookup has to wait on savegame enumeration, so it runs as a coroutine and the
            // command itself returns at once.
            GameUtl.GameComponent<TimeSource>().Timing.Start(SerializationCommands.LoadGameCrt(console, name), null);
        }
        
        private static IEnumerator<NextUpdate> LoadGameCrt(IConsole console, string name)
        {
            SerializationComponent sercomp = GameUtl.GameComponent<SerializationComponent>();
            ByRef<List<SavegameMetaData>> allMetaData = new ByRef<List<SavegameMetaData>>(null);
            // Yielding the Call suspends this coroutine until GetSavegames completes and has
            // assigned allMetaData.Value.
            yield return Timing.Current.Call(sercomp.GetSavegames(allMetaData, false), null);
            // The name match uses ==, so it is exact and case-sensitive; if names repeat, the
            // first in list order wins.
            SavegameMetaData savegameMetaData = allMetaData.Value.FirstOrDefault((SavegameMetaData m) => m.Name == name);
            if (savegameMetaData == null)
            {
                console.WriteLine("Could not find savegame " + name, Array.Empty<object>());
            }
            else
            {
                PhoenixGame phoenixGame = GameUtl.GameComponent<PhoenixGame>();
                console.WriteLine("Loading savegame " + name + "...", Array.Empty<object>());
                // Loading is triggered by finishing the current level with a result that carries
                // the scene binding taken from the metadata.
                phoenixGame.FinishLevel(new LoadLevelGameResult(savegameMetaData.GetLevelSceneBindingToLoad()));
            }
            yield break;
        }
        [ConsoleCommand(Command="list_games", Description="List the names of all saved games")]
        public static void ListSavegames(IConsole console)
        {
            GameUtl.GameComponent<TimeSource>().Timing.Start(SerializationCommands.ListSavegamesCrt(console), null);
        }

        private static IEnumerator<NextUpdate> ListSavegamesCrt(IConsole console)
        {
            SerializationComponent sercomp = GameUtl.GameComponent<SerializationComponent>();
            PlatformData platform = GameUtl.GameComponent<PlatformComponent>().Platform.GetPlatformData();
            // The root path is printed before enumeration starts, so it appears even when no
            // savegames are found.
            console.WriteLine("Savegame directory is " + platform.GetFilePathRoot(), Array.Empty<object>());
            ByRef<List<SavegameMetaData>> saveGames = new ByRef<List<SavegameMetaData>>(null);
            yield return Timing.Current.Call(sercomp.GetSavegames(saveGames, false), null);
            // The using block disposes the enumerator even when the coroutine ends early.
            using (List<SavegameMetaData>.Enumerator enumerator = saveGames.Value.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    SavegameMetaData savegameMetaData = enumerator.Current;
                    // Each entry prints on its own line with a leading space, e.g. name "slot1"
                    // and version 3 give " slot1 v.3".
                    console.WriteLine(string.Format(" {0} v.{1}", savegameMetaData.Name, savegameMetaData.Version), Array.Empty<object>());
                }
                yield break;
            }
        }
        [ConsoleCommand(Command="move_game", Description="(name) (new_extension) Move the named savegame with a different file format and extension")]
        public static void CopySavegame(IConsole console, string name, string newExt)
        {
            GameUtl.GameComponent<TimeSource>().Timing.Start(SerializationCommands.CopySavegameCrt(console, name, newExt), null);
        }

        /// <summary>
        /// Inner copy step: the raw destination stream is wrapped in a writer picked by the
        /// destination extension. All of srcStream is copied into it, and the outcome is stored in
        /// copyResult. The writer is disposed when the using block ends.
        /// </summary>
        private static IEnumerator<NextUpdate> CopyStream(Stream writeStream, ReadStream srcStream, string dstPath, ByRef<bool> copyResult)
        {
            using (WriteStream dstStream = GameUtl.GameComponent<SerializationComponent>().Serializer.OpenStreamForExtension<WriteStream>(Path.GetExtension(dstPath), writeStream, false))
            {
                copyResult.Value = StreamCopy.Copy(srcStream, dstStream);
            }
            yield break;
        }

        /// <summary>
        /// Outer copy step: the raw source stream is wrapped in a reader picked by the source
        /// extension, and the destination record is then opened for writing. The using block keeps
        /// srcStream open across the yield, because the lambda that runs the inner step captures
        /// it.
        /// </summary>
        private static IEnumerator<NextUpdate> CopyStream(Stream readStream, string srcPath, string dstPath, ByRef<bool> copyResult)
        {
            SerializationComponent serializationComponent = GameUtl.GameComponent<SerializationComponent>();
            PlatformData platformData = GameUtl.GameComponent<PlatformComponent>().Platform.GetPlatformData();
            using (ReadStream srcStream = serializationComponent.Serializer.OpenStreamForExtension<ReadStream>(Path.GetExtension(srcPath), readStream, false))
            {
                ByRef<bool> success = new ByRef<bool>(false);
                yield return Timing.Current.Call(platformData.WithRecord(dstPath, PlatformData.OpenMode.Write, (Stream stream) => SerializationCommands.CopyStream(stream, srcStream, dstPath, copyResult), success, true), null);
            }
        }

        private static IEnumerator<NextUpdate> CopySavegameCrt(IConsole console, string name, string newExt)
        {
            SerializationComponent serializationComponent = GameUtl.GameComponent<SerializationComponent>();
            PlatformData platformData = GameUtl.GameComponent<PlatformComponent>().Platform.GetPlatformData();
            ByRef<List<SavegameMetaData>> savegames = new ByRef<List<SavegameMetaData>>(null);
            // Unlike the other lookups, this passes true to GetSavegames.
            yield return Timing.Current.Call(serializationComponent.GetSavegames(savegames, true), null);
            SavegameMetaData gameMeta = savegames.Value.FirstOrDefault((SavegameMetaData m) => m.Name == name);
            if (gameMeta == null)
            {
                console.WriteLine("Could not find savegame " + name, Array.Empty<object>());
                yield break;
            }
            string srcPath = gameMeta.Path;
            // GetExtension includes the leading dot, e.g. ".sav" for "slot1.sav". Only a newExt of
            // ".sav" (in any case) stops here; "sav" does not match and continues.
            if (Path.GetExtension(srcPath).Equals(newExt, StringComparison.OrdinalIgnoreCase))
            {
                console.WriteLine("The savegame " + gameMeta.Name + " with path " + gameMeta.Path + " already has the specified format and extension", Array.Empty<object>());
                yield break;
            }
            // ChangeExtension replaces the last extension, e.g. "dir/slot1.sav" with "json" gives
            // "dir/slot1.json".
            string outPath = Path.ChangeExtension(srcPath, newExt);
            ByRef<bool> success = new ByRef<bool>(false);
            ByRef<bool> copyResult = new ByRef<bool>(false);
            // The raw read stream reaches the outer CopyStream through this lambda, which also
            // closes over outPath and copyResult.
            yield return Timing.Current.Call(platformData.WithRecord(srcPath, PlatformData.OpenMode.Read, (Stream stream) => SerializationCommands.CopyStream(stream, srcPath, outPath, copyResult), success, true), null);
            // The branch depends on copyResult, which is written by StreamCopy.Copy; the success
            // flag from WithRecord is not checked here.
            if (!copyResult.Value)
            {
                console.WriteLine("Copy unsuccessful, deleting destination", Array.Empty<object>());
                // Any partly written destination is removed, and the source savegame is left as it
                // was.
                yield return Timing.Current.Call(platformData.DeleteRecord(outPath, success), null);
                yield break;
            }
            // The source is kept under a new name made by appending, e.g. "dir/slot1.sav" becomes
            // "dir/slot1.sav.old".
            string newOutPath = srcPath + ".old";
            console.WriteLine("Move successful, renaming the source savegame to " + newOutPath, Array.Empty<object>());
            yield return Timing.Current.Call(platformData.MoveRecord(srcPath, newOutPath, success), null);
        }

        [ConsoleCommand(Command="delete_game", Description="(name) Delete the named savegame")]
        public static void DeleteSavegame(IConsole console, string name)
        {
            // Like the other lookup commands, this returns at once and the deletion completes in
            // the coroutine.
            GameUtl.GameComponent<TimeSource>().Timing.Start(SerializationCommands.DeleteSavegameCrt(console, name), null);
        }

        private static IEnumerator<NextUpdate> DeleteSavegameCrt(IConsole console, string name)
        {
            SerializationComponent serializationComponent = GameUtl.GameComponent<SerializationComponent>();
            PlatformData platformData = GameUtl.GameComponent<PlatformComponent>().Platform.GetPlatformData();
            ByRef<List<SavegameMetaData>> savegames = new ByRef<List<SavegameMetaData>>(null);
            yield return Timing.Current.Call(serializationComponent.GetSavegames(savegames, false), null);
            // The same exact, first-match name lookup as loading, so only the first of any
            // duplicate names is deleted.
            SavegameMetaData savegameMetaData = savegames.Value.FirstOrDefault((SavegameMetaData m) => m.Name == name);
            if (savegameMetaData == null)
            {
                console.WriteLine("Could not find savegame " + name, Array.Empty<object>());
                yield break;
            }
            ByRef<bool> success = new ByRef<bool>(false);
            yield return Timing.Current.Call(platformData.DeleteRecord(savegameMetaData.Path, success), null);
            // The outcome reported by DeleteRecord in success is the only check; nothing is
            // printed when the deletion succeeds.
            if (!success.Value)
            {
                console.WriteLine("Deleting savegame " + name + " failed", Array.Empty<object>());
            }
        }
    }
}
