/*
 * Level profiler logic that turns an array of all objects into one information entry.
 */
using UnityEngine;
namespace UnityTools.LevelDesign
{
	public interface ILevelProfilerLogic
	{
		InformationEntry Process(GameObject[] allObjects);
	}
}
