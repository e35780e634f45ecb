using System.Diagnostics.CodeAnalysis;
using Base.Core;
using Base.Defs;
using PhoenixPoint.Common.Levels.MapGeneration;
using UnityEngine;

namespace Base.Levels
{
    /// <summary>
    /// Execute with high priority when scene is being loaded.
    /// </summary>
    [DefaultExecutionOrder( -10000000 )]
    [SuppressMessage( "ReSharper", "InconsistentNaming" )]
    public
    class LevelScene : DefineableBehavior, IValidated
    {
        public LevelSceneDef LevelSceneDef => this.Def<LevelSceneDef>();
        [Tooltip("If this is not set the level is run with the default params in its level def")]
        public LevelParamsDef LevelParamsDef;
        /// <summary>
        /// True when a map plot was found in the scene at initialization.
        /// </summary>
        public bool IsProcedural => _isProcedural;
        bool _isProcedural;

        public const string Tag = "LevelScene";

        public override 
        void Initialize( )
        {
            base.Initialize();
            // Tagging lets FindInScene locate this object by tag.
            tag = Tag;
            _isProcedural = MapPlot.FindInScene() != null;
        }

        /// <summary>
        /// Nonstatic version of the tag had some issues when there were two LevelScenes loaded
        /// </summary>
        public static LevelScene FindInScene( )
        {
            // Falls back to finding an object named LevelScene when none carries the tag.
            var levelScene = GameObject.FindGameObjectWithTag( Tag )?.GetComponent<LevelScene>();
            if( levelScene == null )
            {
                levelScene = GameObject.Find( Tag )?.GetComponent<LevelScene>();
            }
            return levelScene;
        }
    }
}
