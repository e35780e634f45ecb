/*
 * Sampling logic over a list of objects; every implementation must assign the out list of used
 * sources before returning.
 */
using System.Collections.Generic;
using UnityEngine;
namespace UnityTools.LevelDesign
{
	public delegate SampleLogicResult SampleLogic(List<GameObject> inputObjects, out List<GameObject> usedSources);
}
