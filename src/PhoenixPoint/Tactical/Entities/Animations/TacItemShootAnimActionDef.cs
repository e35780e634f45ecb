/*
 * An item shoot animation holding a ShootPose clip. Match accepts every context, so in a lookup it
 * takes any request of its type. ValidateObject logs when the clip is missing.
 */
using System;
using Base.Defs;
using Base.Utils.Dbg;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Animations
{
	[DontCreateDefaultDefInstance]
	[CreateAssetMenu(menuName = "Defs/Animations/Item Shoot Anim Action", fileName = "ItemShootAnimActionDef")]
	public class TacItemShootAnimActionDef : TacItemAnimActionBaseDef
	{
		public AnimationClip ShootPose;

		public override bool Match(object context)
		{
			return true;
		}

		public override void ValidateObject()
		{
			base.ValidateObject();
			if (ShootPose == null)
			{
				Diag.LogError(base.name + " has anim action of type " + GetType().Name + " that has null clip in it.", this);
			}
		}
	}
}
