// Stand-in of the Unity engine's Graphics: no shader runs, so a blit copies the source's pixels as they are; draws do nothing.
namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) => Copy(source, dest);

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) => Copy(source, dest);

        public static void CopyTexture(Texture src, Texture dst) => Copy(src, dst);

        public static void SetRenderTarget(RenderTexture rt) => RenderTexture.active = rt;

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, bool castShadows, bool receiveShadows, bool useLightProbes) { }

        private static void Copy(Texture source, Texture dest)
        {
            if (dest == null) return;
            if (dest is RenderTexture rt) rt.Create();
            if (source != null && source != dest) dest.CopyPixelsFrom(source);
        }
    }
}
