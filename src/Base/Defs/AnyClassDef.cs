/*
 * Def whose target type comes from a class name stored in the asset, falling back to the base
 * naming rule when that name does not resolve.
 */
using System;
using UnityEngine;

namespace Base.Defs;

[CreateAssetMenu(fileName = "AnyClassDef", menuName = "Defs/Defs/AnyClass")]
public class AnyClassDef : ObjectDef
{
    public string ClassName;

    public override Type GetTargetType()
    {
        return Type.GetType(this.ClassName) ?? base.GetTargetType();
    }
}
