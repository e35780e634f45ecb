// Stand-in of the Unity engine's DynamicGI: there is no global illumination to update, so it does nothing.
namespace UnityEngine
{
    public static class DynamicGI
    {
        public static void UpdateEnvironment()
        {
        }
    }
}
