/*
 * Default desktop platform. Init creates file-based save data and the generic entitlement handler,
 * and the getters return those same instances, so both are null until Init has run. GPU
 * classification picks a macOS or a Windows helper depending on the running platform. A console
 * command and a static method write a long list of Unity SystemInfo values to the log, one line
 * each. Stack traces for Log messages are turned off during the dump and restored afterwards.
 */
using System;
using Base.Utils.Dbg;
using Base.Utils.GameConsole;
using UnityEngine;
using UnityEngine.Rendering;

namespace Base.Platforms.Generic{
  public class PlatformGeneric : Platform {
    /// <summary>
    /// Protected so the macOS, WSA and Windows subclasses return this same instance; it stays null
    /// until Init runs.
    /// </summary>
    protected PlatformDataFile _platformData;
    /// <summary>
    /// Typed as the base entitlement class, but Init here always assigns the generic handler.
    /// </summary>
    protected PlatformEntitlement _platformEntitlement;
    public override string Name => "Generic";

    public override void Init() {
      // Base initialisation runs before either object is created.
      base.Init();
      this._platformData = new PlatformDataFile();
      // Creates the Savegames folder, so later record calls find their directory.
      this._platformData.Init();
      this._platformEntitlement = new PlatformEntitlementGeneric();
      this._platformEntitlement.Init();
    }

    public override PlatformData GetPlatformData() {
      return this._platformData;
    }

    public override PlatformEntitlement GetPlatformEntitlement() {
      return this._platformEntitlement;
    }

    public override GpuLevel ClassifyGpu()
    {
      // Both the macOS editor and player use the Mac helper; every other runtime, Linux included,
      // uses the Windows helper.
      if (Application.platform == RuntimePlatform.OSXEditor
          || Application.platform == RuntimePlatform.OSXPlayer) 
        return ClassifyGpuMacHelper();
      return ClassifyGpuWindowsHelper();
    }

    /// <summary>
    /// Registered as the dump_system_info console command; the console argument is not used and the
    /// output goes to the log, not the console.
    /// </summary>
    [ConsoleCommand(Command = "dump_system_info", Description = "Write the system info to the log file")]
    public static void DumpSystemInfoConsole(IConsole console) {
      DumpSystemInfo();
    }
    
    public static void DumpSystemInfo() {
      // remember the prior stack trace value so we don't spam the log
      var priorStackTraceValue= Application.GetStackTraceLogType(LogType.Log);
      // Only LogType.Log is changed, so warnings and errors logged in the meantime keep their
      // stack traces.
      Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
      // The braces in the Begin and End lines mark where the dump starts and ends in a log.
      Debug.Log("------------------------");
      Debug.Log("{ Begin System Info Dump");
      // Each line logs name = value, using the value's default string form.
      Debug.Log($"supportsRawShadowDepthSampling = {SystemInfo.supportsRawShadowDepthSampling}");
      Debug.Log($"supportsMotionVectors = {SystemInfo.supportsMotionVectors}");
      Debug.Log($"supportsRenderToCubemap = {SystemInfo.supportsRenderToCubemap}");
      Debug.Log($"supportsImageEffects = {SystemInfo.supportsImageEffects}");
      Debug.Log($"supports3DTextures = {SystemInfo.supports3DTextures}");
      Debug.Log($"supports2DArrayTextures  = {SystemInfo.supports2DArrayTextures}");
      Debug.Log($"supports3DRenderTextures = {SystemInfo.supports3DRenderTextures}");
      Debug.Log($"supportsCubemapArrayTextures = {SystemInfo.supportsCubemapArrayTextures}");
      Debug.Log($"supportsComputeShaders = {SystemInfo.supportsComputeShaders}");
      Debug.Log($"supportsInstancing = {SystemInfo.supportsInstancing}");
      Debug.Log($"supportsHardwareQuadTopology = {SystemInfo.supportsHardwareQuadTopology}");
      Debug.Log($"supports32bitsIndexBuffer = {SystemInfo.supports32bitsIndexBuffer}");
      Debug.Log($"supportsSparseTextures =  {SystemInfo.supportsSparseTextures}");
      // supportedRenderTargetCount is a number, not a flag: how many render targets can be bound
      // at once.
      Debug.Log($"supportedRenderTargetCount = {SystemInfo.supportedRenderTargetCount}");
      Debug.Log($"supportsSeparatedRenderTargetsBlend = {SystemInfo.supportsSeparatedRenderTargetsBlend}");
      Debug.Log($"supportsMultisampledTextures = {SystemInfo.supportsMultisampledTextures}");
      Debug.Log($"supportsMultisampleAutoResolve = {SystemInfo.supportsMultisampleAutoResolve}");
      Debug.Log($"supportsTextureWrapMirrorOnce = {SystemInfo.supportsTextureWrapMirrorOnce}");
      Debug.Log($"usesReversedZBuffer = {SystemInfo.usesReversedZBuffer}");
      // Texture limits are in pixels.
      Debug.Log($"maxTextureSize = {SystemInfo.maxTextureSize}");
      Debug.Log($"maxCubemapSize = {SystemInfo.maxCubemapSize}");
      Debug.Log($"supportsAsyncCompute = {SystemInfo.supportsAsyncCompute}");
      Debug.Log($"supportsGPUFence = {SystemInfo.supportsGPUFence}");
      Debug.Log($"supportsAsyncGPUReadback = {SystemInfo.supportsAsyncGPUReadback}");
      Debug.Log($"supportsMipStreaming = {SystemInfo.supportsMipStreaming}");
      Debug.Log($"supportsShadows = {SystemInfo.supportsShadows}");
      Debug.Log($"hasDynamicUniformArrayIndexingInFragmentShaders = {SystemInfo.hasDynamicUniformArrayIndexingInFragmentShaders}");
      Debug.Log($"hasHiddenSurfaceRemovalOnGPU = {SystemInfo.hasHiddenSurfaceRemovalOnGPU}");
      Debug.Log($"graphicsMultiThreaded = {SystemInfo.graphicsMultiThreaded}");
      // batteryLevel is a fraction from 0 to 1, or -1 when the level is unknown.
      Debug.Log($"batteryLevel = {SystemInfo.batteryLevel}");
      Debug.Log($"operatingSystem = {SystemInfo.operatingSystem}");
      Debug.Log($"processorType = {SystemInfo.processorType}");
      // Processor frequency is in MHz and system memory is in megabytes.
      Debug.Log($"processorFrequency = {SystemInfo.processorFrequency}");
      Debug.Log($"processorCount = {SystemInfo.processorCount}");
      Debug.Log($"systemMemorySize = {SystemInfo.systemMemorySize}");
      Debug.Log($"deviceUniqueIdentifier = {SystemInfo.deviceUniqueIdentifier}");
      Debug.Log($"deviceName = {SystemInfo.deviceName}");
      Debug.Log($"supportsAccelerometer = {SystemInfo.supportsAccelerometer}");
      Debug.Log($"supportsGyroscope = {SystemInfo.supportsGyroscope}");
      Debug.Log($"deviceModel = {SystemInfo.deviceModel}");
      Debug.Log($"supportsVibration = {SystemInfo.supportsVibration}");
      // graphicsShaderLevel is a number, for example 50 for shader model 5.0.
      Debug.Log($"graphicsShaderLevel = {SystemInfo.graphicsShaderLevel}");
      Debug.Log($"graphicsDeviceVersion = {SystemInfo.graphicsDeviceVersion}");
      Debug.Log($"graphicsUVStartsAtTop = {SystemInfo.graphicsUVStartsAtTop}");
      Debug.Log($"supportsLocationService = {SystemInfo.supportsLocationService}");
      Debug.Log($"graphicsDeviceVendorID  = {SystemInfo.graphicsDeviceVendorID}");
      Debug.Log($"graphicsDeviceVendor = {SystemInfo.graphicsDeviceVendor}");
      Debug.Log($"graphicsDeviceName = {SystemInfo.graphicsDeviceName}");
      // graphicsMemorySize is also in megabytes.
      Debug.Log($"graphicsMemorySize = {SystemInfo.graphicsMemorySize}");
      Debug.Log($"supportsAudio = {SystemInfo.supportsAudio}");
      Debug.Log($"graphicsDeviceID = {SystemInfo.graphicsDeviceID}");
      // None is written out by name; any other value, which may combine flags, goes through the
      // enum's ToString.
      if (SystemInfo.copyTextureSupport == CopyTextureSupport.None)
        Debug.Log("copyTextureSupport = None");
      else {
        Debug.Log("copyTextureSupport = " + SystemInfo.copyTextureSupport);
      }
      // The enum switches below log only the members they list; a value that is not listed
      // produces no line at all.
      switch (SystemInfo.npotSupport)
      {
        case NPOTSupport.None:
          Debug.Log("npotSupport = None");
          break;
        case NPOTSupport.Restricted:
          Debug.Log("npotSupport = Restricted");
          break;
        case NPOTSupport.Full:
          Debug.Log("npotSupport = Full");
          break;
      }

      // batteryStatus is Unknown when the status can't be determined.
      switch (SystemInfo.batteryStatus)
      {
        case BatteryStatus.Unknown:
          Debug.Log("batteryStatus = Unknown");
          break;
        case BatteryStatus.Charging:
          Debug.Log("batteryStatus = Charging");
           break;
        case BatteryStatus.Discharging:
          Debug.Log("batteryStatus = Discharging");
           break;
        case BatteryStatus.NotCharging:
          Debug.Log("batteryStatus = NotCharging");
           break;
        case BatteryStatus.Full:
          Debug.Log("batteryStatus = Full");
           break;
      }

      switch (SystemInfo.operatingSystemFamily)
      {
        case OperatingSystemFamily.Other:
          Debug.Log("operatingSystemFamily = Other");
           break;
        case OperatingSystemFamily.MacOSX:
          Debug.Log("operatingSystemFamily = MacOSX");
           break;
        case OperatingSystemFamily.Windows:
          Debug.Log("operatingSystemFamily = Windows");
           break;
        case OperatingSystemFamily.Linux:
          Debug.Log("operatingSystemFamily = Linux");
           break;
      }

      // Only these graphics APIs are named; on any other API the dump has no graphicsDeviceType
      // line.
      switch (SystemInfo.graphicsDeviceType)
      {
        case GraphicsDeviceType.Direct3D11:
          Debug.Log("graphicsDeviceType = Direct3D11");
           break;
        case GraphicsDeviceType.Null:
          Debug.Log("graphicsDeviceType = Null");
           break;
        case GraphicsDeviceType.OpenGLES2:
          Debug.Log("graphicsDeviceType = OpenGLES2");
           break;
        case GraphicsDeviceType.OpenGLES3:
          Debug.Log("graphicsDeviceType = OpenGLES3");
           break;
        case GraphicsDeviceType.PlayStation4:
          Debug.Log("graphicsDeviceType = PlayStation4");
           break;
        case GraphicsDeviceType.XboxOne:
          Debug.Log("graphicsDeviceType = XboxOne");
           break;
        case GraphicsDeviceType.Metal:
          Debug.Log("graphicsDeviceType = Metal");
           break;
        case GraphicsDeviceType.OpenGLCore:
          Debug.Log("graphicsDeviceType = OpenGLCore");
           break;
        case GraphicsDeviceType.Direct3D12:
          Debug.Log("graphicsDeviceType = Direct3D12");
           break;
        case GraphicsDeviceType.Vulkan:
          Debug.Log("graphicsDeviceType = Vulkan");
           break;
        case GraphicsDeviceType.Switch:
          Debug.Log("graphicsDeviceType = Switch");
           break;
        case GraphicsDeviceType.XboxOneD3D12:
          Debug.Log("graphicsDeviceType = XboxOneD3D12");
           break;
      }

      switch (SystemInfo.deviceType)
      {
        case DeviceType.Unknown:
          Debug.Log("deviceType = Unknown");
           break;
        case DeviceType.Handheld:
          Debug.Log("deviceType = Handheld");
           break;
        case DeviceType.Console:
          Debug.Log("deviceType = Console");
           break;
        case DeviceType.Desktop:
          Debug.Log("deviceType = Desktop");
           break;
      }

      // The closing lines match the opening ones, and the saved stack trace setting for Log is
      // restored right after them.
      Debug.Log("End System Info Dump }");
      Debug.Log("---------------------");
      // reset the stack trace logging
      Application.SetStackTraceLogType(LogType.Log, priorStackTraceValue);
    }
  }
}
