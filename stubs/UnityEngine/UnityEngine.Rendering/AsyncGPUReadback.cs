// Stand-in of the Unity engine's UnityEngine.Rendering.AsyncGPUReadback: no GPU exists, so a request completes at once with the texture's pixels as the stand-in holds them.
using System;
using Unity.Collections;

namespace UnityEngine.Rendering
{
    public static class AsyncGPUReadback
    {
        public static AsyncGPUReadbackRequest Request(Texture src, int mipIndex, TextureFormat dstFormat, Action<AsyncGPUReadbackRequest> callback)
        {
            AsyncGPUReadbackRequest request = new AsyncGPUReadbackRequest(src != null ? (byte[])src.Data.Clone() : null);
            callback?.Invoke(request);
            return request;
        }
    }

    public struct AsyncGPUReadbackRequest
    {
        private readonly byte[] _data;

        internal AsyncGPUReadbackRequest(byte[] data)
        {
            _data = data;
        }

        public bool hasError => _data == null;

        public NativeArray<T> GetData<T>() where T : struct => NativeArray<T>.FromBytes(_data ?? new byte[0]);

        public void WaitForCompletion() { }
    }
}
