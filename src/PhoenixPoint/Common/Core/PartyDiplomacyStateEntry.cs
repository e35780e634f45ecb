/*
 * Maps a diplomacy state to the integer range of values it covers and to its display text.
 */
using System;
using Base.UI;
using Base.Utils;

namespace PhoenixPoint.Common.Core
{
  [Serializable]
  public class PartyDiplomacyStateEntry
  {
    public PartyDiplomacyState State;
    public RangeDataInt Range;
    public LocalizedTextBind StateText;

    public string TempStateText => this.State.ToString();
  }
}
