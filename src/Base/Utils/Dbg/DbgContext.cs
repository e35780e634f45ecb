using System;
using System.Collections.Generic;

namespace Base.Utils.Dbg
{
    /// <summary>
    /// Delegate to execute when debug context is run.
    /// </summary>
    /// <param name="ctx">Context that is running.</param>
    public delegate void DbgContextDelegate(DbgContext ctx);

    /// <summary>
    /// Options regarding the debug context.
    /// </summary>
    public enum DbgContextOption
    {
        /// <summary>
        /// Zero, meaning no options are set.
        /// </summary>
        Basic = 0,
        /// <summary>
        /// Enable debug drawig of this context.
        /// </summary>
        EnableDraw = 1,
        /// <summary>
        /// When true, debug context will automatically be destroyed when the C# garbage collector destroys it.
        /// </summary>
        AutoRelease = 4,
        /// <summary>
        /// Same value as AutoRelease, so the default turns on auto-release but not drawing.
        /// </summary>
        Default = 4
    };
}

namespace Base.Utils.Dbg
{
    /// <summary>
    /// A named switch for debug drawing, in a tree under DbgUtil.CtxGeneral. A context draws when
    /// its own DrawSelf is on or when its parent draws, and uses its own DebugDraw or else its
    /// parent's.
    /// </summary>
    public class DbgContext
    {
        private static readonly List<DbgContext> _contexts = new List<DbgContext>();

        private readonly DebugDraw _debugDraw;
        private bool _drawSelf;

        public DbgContext Parent { get; }
        public string Name { get; }
        public DbgContextOption Option { get; }
        public DbgContextDelegate ContextInspectorOverride { get; }
        public DbgContextDelegate SceneDraw { get; }

        public DbgContext(DbgContext parent, string name, bool enableDraw = false, DebugDraw debugDraw = null)
            : this(parent, name, null, null, enableDraw ? DbgContextOption.Default | DbgContextOption.EnableDraw : DbgContextOption.Default, debugDraw)
        {
        }

        public DbgContext(DbgContext parent, string name, DbgContextOption option, DebugDraw debugDraw = null)
            : this(parent, name, null, null, option, debugDraw)
        {
        }

        public DbgContext(DbgContext parent, string name, DbgContextDelegate contextInspectorOverride, DbgContextDelegate sceneDraw, DbgContextOption option = DbgContextOption.AutoRelease, DebugDraw debugDraw = null)
        {
            Parent = parent;
            Name = name;
            Option = option;
            ContextInspectorOverride = contextInspectorOverride;
            SceneDraw = sceneDraw;
            _debugDraw = debugDraw;
            _drawSelf = (option & DbgContextOption.EnableDraw) != 0;
            _contexts.Add(this);
        }

        /// <summary>
        /// Forgets every context, as when the debug tools shut down.
        /// </summary>
        /// <summary>
        /// Forgets this context.
        /// </summary>
        public void Release()
        {
            _contexts.Remove(this);
        }

        public static void ReleaseAll()
        {
            _contexts.Clear();
        }

        public bool DrawSelf
        {
            get => _drawSelf;
            set
            {
                if (_drawSelf == value) {
                    return;
                }
                _drawSelf = value;
                OnToggleDraw();
            }
        }

        public bool Draw => _drawSelf || (Parent != null && Parent.Draw);

        public DebugDraw GetDebugDraw()
        {
            return _debugDraw ?? Parent?.GetDebugDraw() ?? DbgUtil.DefaultDebugDraw;
        }

        /// <summary>
        /// Runs when DrawSelf changes.
        /// </summary>
        public virtual void OnToggleDraw()
        {
        }

        public override string ToString()
        {
            return Parent == null ? Name : Parent + "/" + Name;
        }
    }
}
