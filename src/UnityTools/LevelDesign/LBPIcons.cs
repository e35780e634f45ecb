/*
 * Lazily loads three icon textures from Resources and caches each in a static field, so a texture
 * is loaded on first access and reused afterward.
 */
using UnityEngine;

namespace UnityTools.LevelDesign {
	public static class LBPIcons {
		private static Texture2D m_matIcon;
		private static Texture2D m_vertIcon;
		private static Texture2D m_texelIcon;
		
		public static Texture2D Material {
			get {
				// Unity's overloaded null check also treats a destroyed texture as null, so a
				// destroyed or never-found icon triggers a fresh Resources.Load on the next
				// access.
				if (m_matIcon == null)
					m_matIcon = Resources.Load<Texture2D>("Runtime/LDP/ldp_mat_icon");

				return m_matIcon;
			}
		}

		public static Texture2D Vertex {
			get {
				if (m_vertIcon == null)
					m_vertIcon = Resources.Load<Texture2D>("Runtime/LDP/ldp_vert_icon");

				return m_vertIcon;
			}
		}

		public static Texture2D Texel {
			get {
				if (m_texelIcon == null)
					m_texelIcon = Resources.Load<Texture2D>("Runtime/LDP/ldp_texel_icon");

				return m_texelIcon;
			}
		}
	}
}
