/*
 * Serializable wrapper whose only field is a list of game tag definitions.
 */
using PhoenixPoint.Common.Entities.GameTags;
using System;
using System.Collections.Generic;

namespace PhoenixPoint.Tactical.Entities {
   [Serializable()]
   public struct ListWrapper {
      public List<GameTagDef> PossibleTags;
   }
}
