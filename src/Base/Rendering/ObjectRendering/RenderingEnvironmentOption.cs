/*
 * Rendering options with values 1 and 4, which are separate bit positions.
 */
namespace Base.Rendering.ObjectRendering
{
    public enum RenderingEnvironmentOption
    {
        Orthographic = 1,
        NoBackground = 4
    }
}
