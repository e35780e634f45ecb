/*
 * Holds four global switches, all on by default, for logging actor, item and environment damage
 * and keyword processing failures. Each one can be set from the console under its alias.
 */
using Base.Utils.GameConsole;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities
{
    public static class DamageLogging
    {
        [ConsoleVariable(Alias = "log_damage_actor", Description = "Log actor damage")]
        public static bool LogActorDamage = true;

        [ConsoleVariable(Alias = "log_damage_item", Description = "Log item damage")]
        public static bool LogItemDamage = true;

        [ConsoleVariable(Alias = "log_damage_environment", Description = "Log environment damage")]
        public static bool LogEnvironmentDamage = true;

        [ConsoleVariable(Alias = "log_damage_keyword", Description = "Log keyword processing failures")]
        public static bool LogKeywordProcessingFail = true;
    }

}
