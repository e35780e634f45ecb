/*
 * Runtime faction created from a def; FactionDef reads that def as PPFactionDef, and Init stores
 * BaseDef.
 */
using Base.Defs;

namespace PhoenixPoint.Common.Core
{
  public class PPFaction : Defineable
  {
    public BaseDef BaseDef { get; set; }

    public PPFactionDef FactionDef => this.Def<PPFactionDef>();

    public virtual void Init(BaseDef def, DefRepository repo) => this.BaseDef = def;
  }
}
