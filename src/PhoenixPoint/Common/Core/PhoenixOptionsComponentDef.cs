/*
 * Options component def for this game that adds no members of its own to OptionsComponentDef.
 */
using Base.Core;
using Base.Defs;
using UnityEngine;

namespace PhoenixPoint.Common.Core
{
  [DontCreateDefaultDefInstance]
  [CreateAssetMenu(fileName = "PhoenixOptionsComponentDef", menuName = "Defs/Core/PhoenixOptionsComponent")]
  public class PhoenixOptionsComponentDef : OptionsComponentDef
  {
  }
}
