/*
 * Runtime instance of an effect def. Apply runs OnApply only when the def's conditions pass, and
 * subclasses override OnApply. The static Apply creates an effect from the repository, sets its
 * Source and applies it.
 */
using Base.Defs;
using UnityEngine;

namespace Base.Entities.Effects
{
	public class Effect : Defineable
	{
		public BaseDef BaseDef { get; set; }

		public EffectDef EffectDef
		{
			get
			{
				return this.Def<EffectDef>();
			}
		}

		/// <summary>
		/// Set by Init; the instance Apply overload needs it to create child effects.
		/// </summary>
		public DefRepository Repo { get; protected set; }

		public object Source { get; set; }

		public virtual bool IsSimulation(EffectTarget target)
		{
			return false;
		}

		public void Init(BaseDef def, DefRepository repo)
		{
			BaseDef = def;
			Repo = repo;
		}

		public void Apply(EffectTarget target)
		{
			if (EffectDef.ConditionsMet(target))
			{
				OnApply(target);
			}
		}

		protected virtual void OnApply(EffectTarget target)
		{
		}

		public Effect Apply(EffectDef def, EffectTarget target, object source = null)
		{
			return Apply(Repo, def, target, source);
		}

		public static Effect Apply(DefRepository repo, EffectDef def, EffectTarget target, object source = null)
		{
			Effect effect = repo.Instantiate<Effect>(def);
			// Source is set before Apply so that OnApply can read it.
			effect.Source = source;
			effect.Apply(target);
			return effect;
		}
	}
}
