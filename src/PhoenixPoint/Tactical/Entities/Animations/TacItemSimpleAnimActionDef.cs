/*
 * An item animation with a single Clip. Match accepts every context, so in an ordered lookup it
 * serves as a catch-all for its type. ValidateObject logs when Clip is unset.
 */
using System;
using Base.Defs;
using Base.Utils.Dbg;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Animations
{
	[DontCreateDefaultDefInstance]
	[CreateAssetMenu(menuName = "Defs/Animations/Item Simple Anim Action", fileName = "ItemSimpleAnimActionDef")]
	public class TacItemSimpleAnimActionDef : TacItemAnimActionBaseDef
	{
		public AnimationClip Clip;

		public override bool Match(object context)
		{
			return true;
		}

		public override void ValidateObject()
		{
			base.ValidateObject();
			if (Clip == null)
			{
				Diag.LogError(base.name + " has anim action of type " + GetType().Name + " that has null clip in it.", this);
			}
		}
	}
}
