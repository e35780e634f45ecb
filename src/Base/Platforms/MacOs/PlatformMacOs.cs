/*
 * macOS platform: after the generic setup, Init calls Abort when the GPU lacks BC7 texture
 * support; the error box override here is empty, so no message is shown first.
 */
using Base.Core;
using Base.Platforms.Generic;
using Base.Utils;
using UnityEngine;

namespace Base.Platforms.MacOs {
	public class PlatformMacOs : PlatformGeneric {
		public override string Name => "MacOS";


		public override void Init() {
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
		}

		public override PlatformData GetPlatformData()
		{
			return this._platformData;
		}
	}
}
