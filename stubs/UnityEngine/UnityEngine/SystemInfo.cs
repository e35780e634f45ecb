// Stand-in of the Unity engine's SystemInfo: the machine the player runs on, as .NET reports it. The
// graphics device answers as a plain desktop GPU does (Vulkan, 4 GB, the desktop texture formats);
// nothing is drawn on it, so the features that only rendering uses stay unsupported.
using System;
using System.Runtime.InteropServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string operatingSystem => RuntimeInformation.OSDescription;

        public static OperatingSystemFamily operatingSystemFamily
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return OperatingSystemFamily.Windows;
                }
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    return OperatingSystemFamily.MacOSX;
                }
                return RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? OperatingSystemFamily.Linux : OperatingSystemFamily.Other;
            }
        }

        public static string processorType => RuntimeInformation.ProcessArchitecture.ToString();

        /// <summary>
        /// Always 0 here, unlike Unity, which reports the processor frequency in MHz.
        /// </summary>
        public static int processorFrequency => 0;

        public static int processorCount => Environment.ProcessorCount;

        /// <summary>
        /// The figure the .NET garbage collector reports, in MiB, not the physical RAM that Unity
        /// reports.
        /// </summary>
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));

        /// <summary>
        /// The machine name, unlike Unity's generated identifier, so machines with the same name
        /// share it.
        /// </summary>
        public static string deviceUniqueIdentifier => Environment.MachineName;

        public static string deviceName => Environment.MachineName;

        /// <summary>
        /// The OS architecture, such as X64, in place of the hardware model that Unity reports.
        /// </summary>
        public static string deviceModel => RuntimeInformation.OSArchitecture.ToString();

        public static DeviceType deviceType => DeviceType.Desktop;

        public static float batteryLevel => -1f;

        public static BatteryStatus batteryStatus => BatteryStatus.Unknown;

        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Vulkan;

        public static string graphicsDeviceName => "Stand-in desktop GPU";

        public static string graphicsDeviceVendor => "Stand-in";

        public static string graphicsDeviceVersion => "Vulkan 1.2";

        public static CopyTextureSupport copyTextureSupport => CopyTextureSupport.None;

        public static NPOTSupport npotSupport => NPOTSupport.Full;

        /// <summary>
        /// True for every format, unlike Unity, which checks the format against the device.
        /// </summary>
        public static bool SupportsTextureFormat(TextureFormat format) => true;

        public static bool supportsRawShadowDepthSampling => false;

        public static bool supportsMotionVectors => false;

        public static bool supportsRenderToCubemap => false;

        public static bool supportsImageEffects => false;

        public static bool supports3DTextures => false;

        public static bool supports2DArrayTextures => false;

        public static bool supports3DRenderTextures => false;

        public static bool supportsCubemapArrayTextures => false;

        public static bool supportsComputeShaders => false;

        public static bool supportsInstancing => false;

        public static bool supportsHardwareQuadTopology => false;

        public static bool supports32bitsIndexBuffer => false;

        public static bool supportsSparseTextures => false;

        public static bool supportsSeparatedRenderTargetsBlend => false;

        public static bool supportsMultisampleAutoResolve => false;

        public static bool supportsTextureWrapMirrorOnce => false;

        public static bool usesReversedZBuffer => false;

        public static bool supportsAsyncCompute => false;

        public static bool supportsGPUFence => false;

        public static bool supportsAsyncGPUReadback => false;

        public static bool supportsMipStreaming => false;

        public static bool supportsShadows => false;

        public static bool hasDynamicUniformArrayIndexingInFragmentShaders => false;

        public static bool hasHiddenSurfaceRemovalOnGPU => false;

        public static bool graphicsMultiThreaded => false;

        public static bool supportsAccelerometer => false;

        public static bool supportsGyroscope => false;

        public static bool supportsVibration => false;

        public static bool graphicsUVStartsAtTop => false;

        public static bool supportsLocationService => false;

        /// <summary>
        /// False here, though Unity reports true when an audio device is available for playback.
        /// </summary>
        public static bool supportsAudio => false;

        /// <summary>
        /// Zero here, while a device that Unity renders on reports at least one render target.
        /// </summary>
        public static int supportedRenderTargetCount => 0;

        public static int supportsMultisampledTextures => 0;

        public static int maxTextureSize => 16384;

        public static int maxCubemapSize => 16384;

        public static int graphicsShaderLevel => 50;

        public static int graphicsDeviceVendorID => 0;

        public static int graphicsMemorySize => 4096;

        public static int graphicsDeviceID => 0;
    }
}
