/*
 * Source textures for one surface layer, along with which channel of each map supplies its
 * metallic, smoothness, height and occlusion values.
 */
using System;
using UnityEngine;

namespace UnityTools.SurfaceBlender {
		[Serializable]
		public class TextureGroup {
			public Texture2D baseColor;
			public Texture2D metallic;
			public Texture2D normal;
			public Texture2D heightMap;
			public Texture2D occlusion;
			public Channel metallicChannel = Channel.Grayscale;
			public Channel smoothnessChannel = Channel.A;
			public Channel heightMapChannel = Channel.Grayscale;
			public Channel occlusionChannel = Channel.Grayscale;
		}
}
