namespace Base.Levels.Nav
{
    /// <summary>
    /// Something on the nav mesh that blocks agents while enabled.
    /// </summary>
    public abstract class NavObstacle
    {
        public abstract void SetEnabled(bool enabled);

        public abstract bool GetEnabled();

        /// <summary>
        /// Whether an agent of the areas can pass the obstacle, within the given position
        /// tolerance.
        /// </summary>
        public abstract bool IsPassable(float positionDelta, NavAreas areas);

        public abstract void Destroy();
    }
}
