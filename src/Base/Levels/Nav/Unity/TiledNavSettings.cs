namespace Base.Levels.Nav.Unity
{
    /// <summary>
    /// An agent's settings as the tiled nav uses them, copied from the engine's agent type.
    /// </summary>
    public class TiledNavSettings : NavSettings
    {
        public TiledNavSettings(NavSettings settings)
        {
            Name = settings.Name;
            AgentRadius = settings.AgentRadius;
            AgentHeight = settings.AgentHeight;
            AgentMaxSlope = settings.AgentMaxSlope;
            AgentClimb = settings.AgentClimb;
        }
    }
}
