/*
 * Battle outcome that lists the winning factions; Default leaves FactionWinners null.
 */
using System.Collections.Generic;

namespace PhoenixPoint.Common.Core
{
  public struct TacticalBattleResult
  {
    public static readonly TacticalBattleResult Default;
    public IEnumerable<PPFaction> FactionWinners;
  }
}
