/*
 * Sequential-layout structs for passing native data: a blob as a 64-bit size plus pointer, and a
 * mesh as counted position and triangle-index arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace PhoenixPoint.Common.Utils
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Blob
    {
        public UInt64 size;
        public System.IntPtr nativeData;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SimpleMesh
    {
        public UInt32 positionCount;

        public IntPtr positions;

        public UInt32 triangleCount;

        public IntPtr triangleIndices;
    }
}
