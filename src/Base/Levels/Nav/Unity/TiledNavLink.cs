using Base.Levels.Nav.Tiled;
using UnityEngine;

namespace Base.Levels.Nav.Unity
{
    /// <summary>
    /// A link added to the tiled nav from outside, held by a game object.
    /// </summary>
    public class TiledNavLink : NavLink
    {
        private readonly GameObject _holder;

        public NodeLink NodeLink { get; }

        public TiledNavLink(GameObject holder, NodeLink nodeLink)
        {
            _holder = holder;
            NodeLink = nodeLink;
            nodeLink.NavLink = this;
        }

        public override Vector3 GetStart() => NodeLink.SourcePos;
        public override Vector3 GetEnd() => NodeLink.TargetPos;
        public override bool GetBidirectional() => NodeLink.Bidirectional;
        public override NavAreas GetValidAreas() => new NavAreas(NodeLink.Areas.AreaMask);
        public override GameObject GetHolder() => _holder;
    }
}
