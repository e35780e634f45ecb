/*
 * Base type and lookup for item animations. TacItemAnimActionsDef keeps the default and idle clips
 * plus a list of actions. Lookups return the first action of the asked type whose Match accepts
 * the context, so list order decides priority.
 */
using System;
using System.Linq;
using Base.Defs;
using Base.Utils.Dbg;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Animations
{
	[DontCreateDefaultDefInstance]
	public abstract class TacItemAnimActionBaseDef : BaseDef
	{
		public abstract bool Match(object context);
	}
	[Serializable]
	public class TacItemAnimActionsDef
	{
		public AnimationClip IdlePose;

		public AnimationClip DefaultActionClip;

		public AnimationClip DefaultIdleClip;

		public TacItemAnimActionBaseDef[] AnimActions;

		public T GetAnimAction<T>(TacticalItem source, object context = null) where T : TacItemAnimActionBaseDef
		{
			T animAction = TryGetAnimAction<T>(source, context);
			if (animAction == null)
			{
				// Only logs the miss; it still returns null, so callers must check the result.
				Debug.LogError($"Could not find proper Anim Action for context {context} in {source}.");
			}
			return animAction;
		}

		public T TryGetAnimAction<T>(TacticalItem source, object context = null) where T : TacItemAnimActionBaseDef
		{
			// The first match wins, so catch-all actions belong at the end of AnimActions.
			return (T)AnimActions.FirstOrDefault((TacItemAnimActionBaseDef a) => a is T && a.Match(context));
		}

		public void ValidateObject(UnityEngine.Object context)
		{
			// If any one of the three default clips is missing while actions exist, it logs an
			// error.
			if (AnimActions.Length != 0 && (DefaultActionClip == null || IdlePose == null || DefaultIdleClip == null))
			{
				Diag.LogError(context.name + " has anim actions, but no default / idle animation set.", context);
			}
		}
	}
}
