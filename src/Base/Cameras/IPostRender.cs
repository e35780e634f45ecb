/*
 * Callback interface that receives a Unity Camera for post-render work.
 */
using UnityEngine;

namespace Base.Cameras
{
    public interface IPostRender
    {
        void PostRender(Camera camera);
    }
}
