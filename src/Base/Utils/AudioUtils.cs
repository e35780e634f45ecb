/*
 * Copies an AudioSource's settings onto another, including its custom curves; a curve that ends
 * before time 1 first gets a flat key appended at time 1.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Base.Utils
{
    public static class AudioUtils
	{
		/// <summary>
		/// Copies all properties of an AudioSource to another. Works in EditorPlayMode.
		/// </summary>
		/// <param name="destination">AudioSource to apply settings on.</param>
		/// <param name="source">AudioSource from where settings are taken from.</param>
		public static void CopyAudioSource(AudioSource destination, AudioSource source)
		{
			destination.outputAudioMixerGroup = source.outputAudioMixerGroup;
			destination.mute = source.mute;
			destination.bypassEffects = source.bypassEffects;
			destination.bypassListenerEffects = source.bypassListenerEffects;
			destination.bypassReverbZones = source.bypassReverbZones;
			destination.loop = source.loop;
			destination.priority = source.priority;
			destination.volume = source.volume;
			destination.pitch = source.pitch;
			destination.panStereo = source.panStereo;
			destination.spatialBlend = source.spatialBlend;
			destination.reverbZoneMix = source.reverbZoneMix;
			destination.dopplerLevel = source.dopplerLevel;
			destination.spread = source.spread;
			destination.minDistance = source.minDistance;
			destination.maxDistance = source.maxDistance;

			
			//Adios, custom curves!
			AnimationCurve panLevelCurve = source.GetCustomCurve(AudioSourceCurveType.CustomRolloff);
			AnimationCurve reverbZoneMixCurve = source.GetCustomCurve(AudioSourceCurveType.ReverbZoneMix);
			AnimationCurve spatialBlendCurve = source.GetCustomCurve(AudioSourceCurveType.SpatialBlend);
			AnimationCurve spreadCurve = source.GetCustomCurve(AudioSourceCurveType.Spread);

			// Curves with one key or fewer are not set, so the destination keeps its own curve for
			// that property.
			if (spatialBlendCurve.length > 1)
			{
				PreventCurveNormalization(spatialBlendCurve);
				destination.SetCustomCurve(AudioSourceCurveType.SpatialBlend, spatialBlendCurve);
			}

			if (reverbZoneMixCurve.length > 1)
			{
				PreventCurveNormalization(reverbZoneMixCurve);
				destination.SetCustomCurve(AudioSourceCurveType.ReverbZoneMix, reverbZoneMixCurve);
			}

			if (spreadCurve.length > 1)
			{
				PreventCurveNormalization(spreadCurve);
				destination.SetCustomCurve(AudioSourceCurveType.Spread, spreadCurve);
			}

			// Rolloff mode is copied before the custom rolloff curve, and that curve is only
			// copied when the source uses Custom rolloff.
			destination.rolloffMode = source.rolloffMode;
			
			if (source.rolloffMode == AudioRolloffMode.Custom)
			{
				PreventCurveNormalization(panLevelCurve);
				destination.SetCustomCurve(AudioSourceCurveType.CustomRolloff, panLevelCurve);
			}
			destination.ignoreListenerPause = source.ignoreListenerPause;
			destination.ignoreListenerVolume = source.ignoreListenerVolume;
			destination.spatialize = source.spatialize;
			destination.spatializePostEffects = source.spatializePostEffects;
			destination.velocityUpdateMode = source.velocityUpdateMode;
		}
		
		private static void PreventCurveNormalization(AnimationCurve curve)
		{
			// Empty or single-key curves are left unchanged.
			if (curve.length <= 1)
				return;

			List<Keyframe> keys = new List<Keyframe>(curve.keys);
			Keyframe lastKey = keys[keys.Count - 1];

			// Example: keys at 0 and 0.5 with value 0.3 gain a key at 1.0 with value 0.3; a last
			// key at 0.95 adds nothing.
			if (lastKey.time <= 0.9f)
			{
				// Repeats the last key's value with infinite tangents, so the curve holds that
				// value flat up to time 1.
				Keyframe extraKey = new Keyframe
				{
					time = 1.0f,
					value = lastKey.value,
					inTangent = float.PositiveInfinity,
					outTangent = float.PositiveInfinity
				};

				keys.Add(extraKey);
				// AnimationCurve.keys returns a copy, so the extended array must be assigned back
				// for the curve to change.
				curve.keys = keys.ToArray();
			}
		}
	}
}
