/*
 * Supplies option defaults and a load-time version check for OptionsComponent; the base yields no
 * defaults and accepts every loaded version, so subclasses override these to add values or to
 * reject or migrate loaded ones.
 */
using System.Collections.Generic;
using Base.Defs;
using UnityEngine;

namespace Base.Core
{
  [DontCreateDefaultDefInstance]
  [CreateAssetMenu(fileName = "OptionsComponentDef", menuName = "Defs/Core/OptionsComponent")]
  public class OptionsComponentDef : BaseDef
  {
    public virtual IEnumerable<KeyValuePair<string, object>> DefaultOptionValues()
    {
      yield break;
    }

    public virtual bool OptionValuesLoaded(Dictionary<string, object> loadedValues, int currentVersion, int loadedVersion)
    {
      return true;
    }
  }
}
