namespace PhoenixPoint.Tactical.Levels.Design {
   ///<summary>
   ///Represents the available types for a <see cref="TacObject"/>, and how it could be destroyed.
   ///</summary>
   public enum TacObjectType {
      ///<summary>
      ///Mundane objects; not Destructible at all.
      ///</summary>
      Inert,
      ///<summary>
      ///Static <see cref="TacObject"/>s that simply disappear when annihilated.
      ///</summary>
      Breakable,
      ///<summary>
      ///Static <see cref="TacObject"/>s that are meant to be destroyed and/or created at certain times,
      ///and replaced with a prefabbed alternative.
      ///</summary>
      MeshCut
   }
}
