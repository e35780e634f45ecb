/*
 * Loads a Unity object of a given type from an asset bundle path.
 */
using System;
using UnityEngine;

namespace I2.Loc
{
    public interface IResourceManager_Bundles
    {
        UnityEngine.Object LoadFromBundle(string path, Type assetType);
    }
}
