using UnityEngine;

namespace Base.Levels.Nav.Tiled
{
    /// <summary>
    /// An obstacle on the tiled nav at its holder's position: while enabled, the nodes it covers
    /// have no areas for agents.
    /// </summary>
    public class TiledNavObstacle : NavObstacle
    {
        private readonly GameObject _holder;
        private readonly TiledNav _nav;
        private bool _enabled;

        public NodeObstacle NodeObstacle { get; }

        public TiledNavObstacle(GameObject holder, NavSettings settings, TiledNav nav, NodeAreas areas)
        {
            _holder = holder;
            _nav = nav;
            NodeObstacle = new NodeObstacle(areas, settings);
        }

        /// <summary>
        /// Enabling again moves the obstacle to the holder's current position.
        /// </summary>
        public override void SetEnabled(bool enabled)
        {
            if (_enabled)
            {
                _nav.RemoveObstacle(NodeObstacle);
            }
            _enabled = enabled;
            if (enabled)
            {
                NodeObstacle.SetPosition(_holder.transform.position);
                _nav.AddObstacle(NodeObstacle);
            }
        }

        public override bool GetEnabled()
        {
            return _enabled;
        }

        /// <summary>
        /// Agents of areas the obstacle does not block pass it.
        /// </summary>
        public override bool IsPassable(float positionDelta, NavAreas areas)
        {
            return !_enabled || (NodeObstacle.Areas.AreaMask & areas.GetBitMask()) == 0;
        }

        public override void Destroy()
        {
            SetEnabled(false);
        }
    }
}
