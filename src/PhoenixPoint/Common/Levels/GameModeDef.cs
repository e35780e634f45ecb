/*
 * Abstract definition asset for a selectable game mode. It holds a name and localized play and
 * description texts, and each concrete mode must supply the scene binding to load.
 */
using Base;
using Base.Core;
using Base.Defs;
using PhoenixPoint.Common.Core;
using Base.Entities.Abilities;
using Base.Levels;
using Base.UI;
using I2.Loc;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Levels.Params;
using UnityEngine;

namespace PhoenixPoint.Common.Levels
{
    public abstract class GameModeDef : BaseDef
    {
        public string Name;
        public LocalizedTextBind PlayText;
        public LocalizedTextBind Description;

        public abstract LevelSceneBinding LevelSceneBinding { get; }
    }
}
