/*
 * Serializable pair of a tag string and an actor object definition.
 */
using Base.Defs;
using System;

namespace PhoenixPoint.Tactical.Levels {
   [Serializable()]
   public struct ActorDefTag {
      public string Tag;
      
      public ObjectDef ActorDef;
   }
}
