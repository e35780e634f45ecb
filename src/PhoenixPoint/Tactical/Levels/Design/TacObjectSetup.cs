/*
 * Declares a component that also runs in edit mode, yet has no fields or behaviour of its own.
 */
using Base.Core;
using Base.Eventus;
using Base.Levels;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Tactical.Levels.Destruction;
using PhoenixPoint.Tactical.View;
using UnityEngine;
using UnityEngine.AI;

namespace PhoenixPoint.Tactical.Levels.Design
{
    [ExecuteInEditMode]
    public class TacObjectSetup : MonoBehaviour
    {
    }
}
