/*
 * Holds the header of a savegame: its name, creation time, format version, build revision and the
 * level/scene binding to restore. The public constructor stamps the current local time and build
 * revision. GetLevelSceneBindingToLoad passes this object to the stored binding's
 * CloneAndAddLevelParams.
 */
using System;
using Base.Build;
using Base.Levels;
using Base.Serialization.General;
using Base.Utils;

namespace Base.Serialization;

[SerializeType(Embedded = false)]
public class SavegameMetaData : ILevelParams
{
	/// <summary>
	/// Unlike the other fields, Path has no SerializeMember attribute.
	/// </summary>
	public string Path;

	[SerializeMember]
	public string Name;

	[SerializeMember]
	public UnityDateTime SaveCreated;

	[SerializeMember]
	public int Version;

	[SerializeMember]
	public int BuildRevisionNumber;

	[SerializeMember]
	public LevelSceneBinding LevelSceneBinding;

	public SavegameMetaData(string name, int version)
	{
		Name = name;
		Version = version;
		SaveCreated = DateTime.Now;
		BuildRevisionNumber = RuntimeBuildInfo.BuildRevisionNumber;
	}

	protected SavegameMetaData()
	{
	}

	public LevelSceneBinding GetLevelSceneBindingToLoad()
	{
		return LevelSceneBinding.CloneAndAddLevelParams(this);
	}
}
