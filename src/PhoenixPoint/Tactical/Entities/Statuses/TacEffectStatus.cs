/*
 * Status that owns one Effect, created from TacEffectStatusDef.EffectDef in Init, and applies it
 * to its actor. This happens on the first application when the def asks for it, then at each turn
 * start, or at each turn end when ApplyOnTurnStart is false. The _doNotApplyEffectThisTurn flag
 * skips one turn-start application after a re-application during the actor's own faction turn, or
 * after an unapply request. ApplyEffect does nothing once unapply is requested or the actor is
 * immune.
 */
using Base.Defs;
using Base.Entities.Effects;
using Base.Entities.Statuses;
using Base.Serialization.General;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatus))]
	public class TacEffectStatus : TacStatus
	{
		public TacEffectStatusDef TacEffectStatusDef => this.Def<TacEffectStatusDef>();

		public override float Value
		{
			get
			{
				return TacEffectStatusDef.DisplayValue ? 1f : base.Value;
			}
		}

		public Effect Effect { get; private set; }

		protected bool _doNotApplyEffectThisTurn;

		public override void Init(BaseDef def, DefRepository repo)
		{
			base.Init(def, repo);
			Effect = repo.Instantiate<Effect>(TacEffectStatusDef.EffectDef, null, null, null, false);
			// With StatusAsEffectSource set, this status is the effect's source; otherwise the
			// status Source is used, falling back to this status when Source is null.
			if (!TacEffectStatusDef.StatusAsEffectSource)
			{
				Effect.Source = Source ?? this;
			}
			else
			{
				Effect.Source = this;
			}
		}

		public override void OnApply(StatusComponent statusComponent)
		{
			var applied = Applied;
			base.OnApply(statusComponent);

			if (!TacEffectStatusDef.StatusAsEffectSource)
			{
				Effect.Source = Source ?? this;
			}

			if (TacEffectStatusDef.ApplyOnStatusApplication && !applied)
			{
				ApplyEffect();
			}

			if (TacticalLevel.CurrentFaction != TacticalActorBase.TacticalFaction)
			{
				_doNotApplyEffectThisTurn = false;
			}
			else
			{
				_doNotApplyEffectThisTurn = applied;
			}
		}

		public override void OnUnapply()
		{
			base.OnUnapply();
			ParticleEffect particleEffect = Effect as ParticleEffect;
			if (particleEffect != null)
			{
				particleEffect.Destroy();
			}
		}

		public override void StartTurn()
		{
			base.StartTurn();

			if (_doNotApplyEffectThisTurn)
			{
				_doNotApplyEffectThisTurn = false;
				return;
			}

			if (TacEffectStatusDef.ApplyOnTurnStart)
			{
				ApplyEffect();
			}
		}

		public override void EndTurn()
		{
			// The effect runs before base.EndTurn can unapply an expiring status, so the last turn
			// still gets its effect.
			if (!TacEffectStatusDef.ApplyOnTurnStart)
			{
				ApplyEffect();
			}
			base.EndTurn();
		}

		public override void RequestUnapply(StatusComponent statusComponent)
		{
			base.RequestUnapply(statusComponent);
			_doNotApplyEffectThisTurn = true;
		}

		public virtual void ApplyEffect()
		{
			if (UnapplyRequested || ActorIsImmune(TacticalActorBase))
			{
				return;
			}

			EffectTarget target = GetEffectTarget();
			Effect.Apply(target);
		}

		public virtual EffectTarget GetEffectTarget()
		{
			return TacUtil.GetActorEffectTarget(TacticalActorBase, null);
		}
	}
}
