/*
 * Asset describing how a breakable material breaks: gib and effect prefabs, clips, the gib
 * survival rate, the debris sound count and template, and the breaking event. When enabled, it
 * folds the flat arrays into three BreakableFxSettings groups. Breakable reads _Effects,
 * AudioTemplate, BreakingEvent, DebrisSound and DebrisSoundEventsCount.
 */
using AK.Wwise;
using Base;
using Base.Defs;
using PhoenixPoint.Tactical.Eventus;
using UnityEngine;
using UnityEngine.Serialization;

namespace PhoenixPoint.Tactical.Levels.Destruction
{
	[CreateAssetMenu(fileName = "BreakableMaterialDef", menuName = "Defs/Levels/Destruction/BreakableMaterialDef")]
	public class BreakableMaterialDef : BaseDef
	{
		/// <summary>
		/// Gibs feed GibSettings. SpawnGibsFx and NoSpawnGibsFx both receive the same _Effects and
		/// _AudioEffects arrays.
		/// </summary>
		protected void OnEnable()
		{
			base.OnEnable();
			this.InitSettings(ref this.GibSettings, this._Gibs, this._GibsAudioEffects);
			this.InitSettings(ref this.SpawnGibsFx, this._Effects, this._AudioEffects);
			this.InitSettings(ref this.NoSpawnGibsFx, this._Effects, this._AudioEffects);
		}

		/// <summary>
		/// Creates the group if it is null, then adds the array entries through
		/// Global.AddNotContained.
		/// </summary>
		private void InitSettings(ref BreakableFxSettings settings, GameObject[] spawnObjects, AudioClip[] audioEffects)
		{
			if (settings == null)
			{
				settings = new BreakableFxSettings();
			}
			Global.AddNotContained<GameObject>(settings.SpawnObjects, spawnObjects);
			Global.AddNotContained<AudioClip>(settings.AudioEffects, audioEffects);
		}

		[FormerlySerializedAs("Gibs")]
		public GameObject[] _Gibs;

		[FormerlySerializedAs("GibsAudioEffects")]
		public AudioClip[] _GibsAudioEffects;

		[FormerlySerializedAs("Effects")]
		public GameObject[] _Effects;

		[FormerlySerializedAs("AudioEffects")]
		public AudioClip[] _AudioEffects;

		public float GibsSurvivalRatePerc = 13f;

		public BreakableFxSettings GibSettings;

		/// <summary>
		/// Sets the total number of debris sound posts in Breakable.PlayAudio; values below 1 still
		/// give one post.
		/// </summary>
		[FormerlySerializedAs("DebrisCount")]
		public int DebrisSoundEventsCount = 3;

		public BreakableFxSettings SpawnGibsFx;

		public BreakableFxSettings NoSpawnGibsFx;

		public GameObject AudioTemplate;

		public TacticalEventDef BreakingEvent;

		public AK.Wwise.Event DebrisSound;
	}
}
