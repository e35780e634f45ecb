/*
 * Windows platform that runs the generic setup and aborts on GPUs without BC7 texture support,
 * first showing a native message box through user32 calls.
 */
using System;
using Base.Core;
using Base.Platforms.Generic;
using Base.Utils;
using UnityEngine;
using UnityEngine.Rendering;
using Debug = UnityEngine.Debug;
using System.Runtime.InteropServices;
using Base.Audio;
using Base.Utils.GameConsole;

namespace Base.Platforms.Windows
{
	public class PlatformWindows : PlatformGeneric
	{
		public override string Name => "Windows";

		[DllImport("user32.dll")]
		private static extern IntPtr GetActiveWindow();
		[DllImport("user32.dll", SetLastError = true)]
		private static extern int MessageBox(IntPtr hwnd, String lpText, String lpCaption, uint uType);

		public override void Init()
		{
			base.Init();
			// disallow GPUs that don't support BC7 texture compression.
			if (!SystemInfo.SupportsTextureFormat(TextureFormat.BC7))
			{
				this.SystemErrorBox("GPU not supported", "This GPU isn't supported");
				Abort();
			}
		}

		public override void SystemErrorBox(string title, string body)
		{
			// The box is parented to the active window; body goes in as the text and title as the
			// caption, following the Win32 parameter order.
			MessageBox(GetActiveWindow(), body, title, 0x00000010);
		}
	}
}
