using UnityEngine;

namespace Base.Utils
{
    /// <summary>
    /// Resizes textures by bilinear sampling.
    /// </summary>
    public static class TextureScaler
    {
        /// <summary>
        /// Replaces texture with a copy of width by height pixels and destroys the original, which
        /// the caller no longer holds.
        /// </summary>
        public static void Scale(ref Texture2D texture, int width, int height, bool mipChain)
        {
            Texture2D source = texture;
            Texture2D scaled = new Texture2D(width, height, source.format, mipChain);
            for (int y = 0; y < height; y++)
            {
                // Each target pixel samples the source at its centre, e.g. 4 to 2 pixels samples
                // 0.5 and 2.5.
                float sourceY = (y + 0.5f) * source.height / height - 0.5f;
                for (int x = 0; x < width; x++)
                {
                    float sourceX = (x + 0.5f) * source.width / width - 0.5f;
                    scaled.SetPixel(x, y, Sample(source, sourceX, sourceY));
                }
            }
            scaled.Apply();
            Object.Destroy(source);
            texture = scaled;
        }

        private static Color Sample(Texture2D source, float x, float y)
        {
            int x0 = Mathf.FloorToInt(x);
            int y0 = Mathf.FloorToInt(y);
            float fx = x - x0;
            float fy = y - y0;
            // GetPixel clamps coordinates, so the edges repeat their outermost pixels.
            Color bottom = Color.Lerp(source.GetPixel(x0, y0), source.GetPixel(x0 + 1, y0), fx);
            Color top = Color.Lerp(source.GetPixel(x0, y0 + 1), source.GetPixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(bottom, top, fy);
        }
    }
}
