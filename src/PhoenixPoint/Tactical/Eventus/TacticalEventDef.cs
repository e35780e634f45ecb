/*
 * Describes a tactical event as a def asset: context settings for where it attaches, plus up to
 * five optional handler data blocks (audio, particle, effect, status, camera), each switched on by
 * its own flag. EventDataHandlers builds the list of enabled blocks, or hands off to
 * HandlersPrototype so several defs can share one handler set. ValidateObject logs errors when a
 * def mixes a prototype with its own handlers, or names a group that does not list it.
 */
using Base.Audio;
using Base.Core;
using Base.Defs;
using Base.Entities.Effects;
using Base.Entities.Statuses;
using Base.Eventus;
using Base.ParticleSystems;
using PhoenixPoint.Tactical.Cameras;
using PhoenixPoint.Tactical.Eventus.Contexts;
using PhoenixPoint.Tactical.Levels;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.Eventus
{
	[CreateAssetMenu(fileName = "TacticalEventDef", menuName = "Defs/Events/TacticalEventDef")]
	[DontCreateDefaultDefInstance]
	public class TacticalEventDef : BaseEventDef
	{
		[Header("Context Parameters")]
		[HideIfEmbedded]
		[Tooltip("Transform in the rig to attach to.")]
		public string EventTransformName = "Main";
		[HideIfEmbedded]
		[Tooltip("What target transform the context will get")]
		public TacticalTransformTarget TransformTarget;
		[HideIfEmbedded]
		[Tooltip("if true will add 'EXT_' prefix and 'Context' suffix unless it already starts with EXT_ ")]
		public bool AddPrefixSuffix = true;

		public bool RaiseOnLateUpdate = false;
		public TacticalEventOrderedGroupDef EventGroup;

		[HideIfEmbedded]
		[Header("Handlers:")]
		[Tooltip("Point to another EventDef from where to take handlers data (stuff below)")]
		public TacticalEventDef HandlersPrototype;

		public bool AudioDataEnabled;
		public AudioEventData AudioData;

		public bool ParticleDataEnabled;
		public ParticleEventData ParticleData;

		public bool EffectDataEnabled;
		public EffectEventData EffectData;

		public bool StatusDataEnabled;
		public StatusEventData StatusData;

		public bool CameraDataEnabled;
		public CameraEventData CameraData;

		private List<BaseEventData> _eventDataHandlersCache;
		public override List<BaseEventData> EventDataHandlers
		{
			get
			{
				// A set prototype wins outright. This def's own handler flags are ignored and the
				// prototype's list is returned.
				if (HandlersPrototype)
				{
					return HandlersPrototype.EventDataHandlers;
				}

				// Outside play mode the list is rebuilt on every read, so inspector edits show up
				// at once. In play mode it is built once and then cached.
				if (_eventDataHandlersCache == null || !Application.isPlaying)
				{
					_eventDataHandlersCache = new List<BaseEventData>(5);

					if (AudioDataEnabled)
						_eventDataHandlersCache.Add(AudioData);

					if (ParticleDataEnabled)
						_eventDataHandlersCache.Add(ParticleData);

					if (EffectDataEnabled)
						_eventDataHandlersCache.Add(EffectData);

					if (StatusDataEnabled)
						_eventDataHandlersCache.Add(StatusData);

					if (CameraDataEnabled)
						_eventDataHandlersCache.Add(CameraData);

					// Each enabled block is pointed back at this def, so a handler knows which
					// event it serves.
					foreach (var handler in _eventDataHandlersCache)
						handler.EventDef = this;
				}

				return _eventDataHandlersCache;
			}
		}

		public override void ValidateObject()
		{
			base.ValidateObject();

			var anyHandlers = AudioDataEnabled
				|| ParticleDataEnabled
				|| EffectDataEnabled
				|| StatusDataEnabled
				|| CameraDataEnabled;
			if (HandlersPrototype && anyHandlers)
			{
				UnityEngine.Debug.LogError("EventDef " + name + " has handler prototype " + HandlersPrototype.name
					+ " and handler data. This is not allowed.", this);
			}

			if (EventGroup != null && !Enumerable.Contains(EventGroup.Events, this))
			{
				UnityEngine.Debug.LogError("EventDef " + name + " has assigned event group " + EventGroup.name
					+ ", which it doesn't belong to!", this);
			}
		}
	}
}
