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

        public static AsyncGPUReadbackRequest Request(Texture src, int mipIndex = 0, Action<AsyncGPUReadbackRequest> callback = null)
        {
            return Request(src, mipIndex, TextureFormat.RGBA32, callback);
        }
    }

    public struct AsyncGPUReadbackRequest
    {
        private readonly byte[] _data;

        internal AsyncGPUReadbackRequest(byte[] data)
        {
            _data = data;
        }

        public bool done => true;
        public bool hasError => _data == null;
        public int layerCount => 1;
        public int layerDataSize => _data?.Length ?? 0;

        public NativeArray<T> GetData<T>(int layer = 0) where T : struct => NativeArray<T>.FromBytes(_data ?? new byte[0]);

        public void Update() { }

        public void WaitForCompletion() { }
    }
}
