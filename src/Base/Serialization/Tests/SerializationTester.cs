/*
 * Runs a save/load round trip as a Unity component. Awake builds a set of linked objects, and
 * Start launches a coroutine that writes them to a savegame and reads that savegame back. The
 * coroutine then moves the first file aside with an _org suffix and writes the read objects again
 * under the original name, leaving two files side by side. Awake must run first because the
 * coroutine uses the repository, serialization component and timing that it looks up.
 */
using Base.Core;
using Base.Defs;
using Base.Serialization;
using Base.Serialization.Json;
using Base.Utils;
using PhoenixPoint.Common.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Base.Serialization.Tests
{
	public class SerializationTester : MonoBehaviour
	{
		private void Awake()
		{
			this.Repo = GameUtl.Game().GetComponent<DefRepository>();
			this.SerializationComponent = this.Repo.GetComponent<SerializationComponent>();
			this.Timing = this.Repo.GetComponent<TimeSource>().Timing;
			this._defineablePig = this.Repo.Instantiate<DefineablePig>(this.DefineablePigDef, null, null, null, false);
			this._pig = new GuineaPig();
			this._pig.Init(15);
			// The two GuineaPigs refer to each other, forming a reference cycle, and the second
			// one also refers to the object instantiated from the def.
			this._pig.Other = new GuineaPig();
			this._pig.Other.Other = this._pig;
			this._pig.Other.Field = 77;
			this._pig.Other.ChProp = 'O';
			this._pig.Other.Name = null;
			this._pig.Other.DefineablePig = this._defineablePig;
			// A child of this object, so the GetChildren query in DoTests picks it up.
			GameObject gameObject = new GameObject("TesterDaughter");
			gameObject.transform.parent = base.transform;
			gameObject.transform.position = new Vector3(1f, 2f, 3f);
			gameObject.layer = UnityLayers.Beauty.Index;
			gameObject.tag = "Decoration";
			Kitten brownie = new Kitten(null)
			{
				Name = "Brownie"
			};
			this._kitties.Add(brownie);
			Kitten creamie = new Kitten(brownie)
			{
				Name = "Creamie"
			};
			this._kitties.Add(creamie);
			Kitten mike = new Kitten(brownie)
			{
				Name = "Mike"
			};
			this._kitties.Add(mike);
			Kitten cutie = new Kitten(mike)
			{
				Name = "Cutie"
			};
			this._kitties.Add(cutie);
			// After the reversal the list order is Cutie, Mike, Creamie, Brownie, so each kitten
			// comes before the kitten passed to its constructor.
			this._kitties.Reverse();
		}

		private void Start()
		{
			this.Timing.Start(this.DoTests(), null);
		}

		private IEnumerator<NextUpdate> DoTests()
		{
			// The saved contents are the two pigs, then the GameObjects of this transform's
			// children, then the kittens.
			IEnumerable<object> contents = Global.Enumerate<object>(new object[]
			{
				this._pig,
				this._defineablePig
			}).Concat(from t in UnityUtil.GetChildren(this.transform)
			select t.gameObject).Concat(this._kitties);
			string saveName = Path.GetFileNameWithoutExtension(this.FilePath);
			ByRef<SavegameMetaData> metaData = new ByRef<SavegameMetaData>(new SavegameMetaData(saveName, this.SerializationComponent.SavegameVersion));
			ByRef<bool> success = new ByRef<bool>(false);
			// Each step yields until the called coroutine finishes, so the file exists before it
			// is listed and read.
			yield return this.Timing.Call(this.SerializationComponent.WriteSavegame(metaData.Value, contents, SerializationTester.SaveExt, success), null);
			this.gameObject.name += "_org";
			ByRef<List<SavegameMetaData>> saveGames = new ByRef<List<SavegameMetaData>>(null);
			yield return this.Timing.Call(this.SerializationComponent.GetSavegames(saveGames, false), null);
			// Finds the savegame just written by its name; First throws if it is missing.
			metaData.Value = saveGames.Value.First((SavegameMetaData m) => m.Name == saveName);
			ByRef<IEnumerable<object>> readResult = new ByRef<IEnumerable<object>>(null);
			yield return this.Timing.Call(this.SerializationComponent.ReadSavegame(metaData.Value, readResult), null);
			List<object> readContents = readResult.Value.ToList<object>();
			// Any earlier _org file is deleted first, because File.Move throws when the
			// destination already exists.
			string origFilePath = this.GetPathWithSuffix(metaData.Value.Path, "_org");
			File.Delete(origFilePath);
			File.Move(metaData.Value.Path, origFilePath);
			SavegameMetaData writer = new SavegameMetaData(saveName, this.SerializationComponent.SavegameVersion);
			// Writes the read-back objects under the same name, so the new file sits beside the
			// _org copy.
			yield return this.Timing.Call(this.SerializationComponent.WriteSavegame(writer, readContents, SerializationTester.SaveExt, success), null);
			yield break;
		}

		/// <summary>
		/// Puts the suffix before the extension, for example save.jsav with _org gives
		/// save_org.jsav.
		/// </summary>
		private string GetPathWithSuffix(string path, string suffix)
		{
			string extension = Path.GetExtension(path);
			return Global.StripSuffix(path, extension) + suffix + extension;
		}

		/// <summary>
		/// Compares two files byte by byte. Identical paths count as equal without opening the
		/// files, and files of different lengths are unequal. Otherwise the loop stops at the first
		/// differing byte or when both streams reach end of file (-1).
		/// </summary>
		private bool FileCompare(string file1, string file2)
		{
			if (file1 == file2)
			{
				return true;
			}
			FileStream firstStream = new FileStream(file1, FileMode.Open, FileAccess.Read);
			FileStream secondStream = new FileStream(file2, FileMode.Open, FileAccess.Read);
			if (firstStream.Length != secondStream.Length)
			{
				firstStream.Close();
				secondStream.Close();
				return false;
			}
			int firstByte;
			int secondByte;
			do
			{
				firstByte = firstStream.ReadByte();
				secondByte = secondStream.ReadByte();
			}
			while (firstByte == secondByte && firstByte != -1);
			firstStream.Close();
			secondStream.Close();
			return firstByte - secondByte == 0;
		}

		/// <summary>
		/// Parses a JSON file and writes it back beside the original with an _1 suffix.
		/// </summary>
		private void JsonReadWrite(string path)
		{
			object parsedJson = Parser.ParseJsonFile(path);
			string copyPath = this.GetPathWithSuffix(path, "_1");
			Writer.WriteJson(parsedJson, copyPath);
		}

		/// <summary>
		/// The extension passed to WriteSavegame.
		/// </summary>
		private const string SaveExt = ".jsav";

		public string FilePath;

		public DefRepository Repo;

		public SerializationComponent SerializationComponent;

		public Timing Timing;

		public DefineablePigDef DefineablePigDef;

		private GuineaPig _pig;

		private DefineablePig _defineablePig;

		private List<Kitten> _kitties = new List<Kitten>();
	}
}
