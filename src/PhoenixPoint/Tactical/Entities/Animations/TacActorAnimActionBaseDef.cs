/*
 * Abstract base for animation action defs; each subclass decides through Match whether it fits a
 * context.
 */
using Base.Defs;
using Base.Serialization.General;

namespace PhoenixPoint.Tactical.Entities.Animations
{
	[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
	public abstract class TacActorAnimActionBaseDef : BaseDef
	{
		public abstract bool Match(object context);
	}
}
