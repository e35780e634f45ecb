/*
 * Declares an empty MonoBehaviour with no fields or methods, so attaching it to a scene object
 * adds no behaviour.
 */
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Serialization;
using Base.Serialization.General;
using Base.UI;
using Base.Utils;
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PhoenixPoint.Common.Levels
{
    public class BootSceneController : MonoBehaviour
    {

    }
}
