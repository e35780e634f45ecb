/*
 * Makes an actor holographic while the status is applied. On apply it can destroy character-layer
 * colliders, raises a TacticalActor's deployment cost, and swaps in a special shader for
 * highlightable actors. OnUnapply only clears the shader.
 */
using Base.Entities.Statuses;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Utils;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatus))]
	public class HolographicStatus : TacStatus
	{
		public HolographicStatusDef HolographicStatusDef
		{
			get
			{
				return (HolographicStatusDef)this.BaseDef;
			}
		}

		public override void OnApply(StatusComponent statusComponent)
		{
			base.OnApply(statusComponent);
			if (this.HolographicStatusDef.DestroyColliders)
			{
				// Destroys the colliders on the Characters layer for each addon enumerated from
				// the root addon.
				foreach (Addon addon in this.TacticalActorBase.AddonsManager.RootAddon)
				{
					addon.DestroyColliders(UnityLayers.Characters);
				}
			}
			if (this.TacticalActor != null)
			{
				this.TacticalActor.DeploymentCost += this.HolographicStatusDef.DeploymentCostIncrease;
			}
			if (this.HolographicStatusDef.HolographicShader != null && this.TacticalActorBase is IHighlightable)
			{
				((IHighlightable)this.TacticalActorBase).SetSpecialShader(this.HolographicStatusDef.HolographicShader);
			}
		}

		public override void OnUnapply()
		{
			// The shader is cleared before the base unapply runs.
			if (this.HolographicStatusDef.HolographicShader != null && this.TacticalActorBase is IHighlightable)
			{
				((IHighlightable)this.TacticalActorBase).SetSpecialShader(null);
			}
			base.OnUnapply();
		}
	}
}
