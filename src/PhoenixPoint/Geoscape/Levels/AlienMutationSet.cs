/*
 * Serializable data listing which alien mutation classes to generate, each paired with how many
 * instances of that class to create.
 */
using System;
using System.Collections.Generic;
using PhoenixPoint.Common.Entities;
using UnityEngine;
using UnityEngine.Serialization;

namespace PhoenixPoint.Geoscape.Levels
{
	[Serializable]
	public class AlienMutationSet
	{
		[Tooltip("All mutations that will be generated. Game will try to generate unique mutation per alien base.")]
		public List<MutationInstanceData> Mutations = new List<MutationInstanceData>();

		[Serializable]
		public class MutationInstanceData
		{
			[Tooltip("Type of mutation to generate")]
			public AlienMutationClassDef MutationType;
			[Tooltip("Number of mutations to generate for given mutation type")]
			public int Instances = 1;
		}
	}
}
