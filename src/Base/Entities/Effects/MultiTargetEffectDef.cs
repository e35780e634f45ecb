/*
 * Def naming the effect applied to each single target.
 */
namespace Base.Entities.Effects
{
	public class MultiTargetEffectDef : EffectDef
	{
		public EffectDef SingleTargetEffect;
	}
}
